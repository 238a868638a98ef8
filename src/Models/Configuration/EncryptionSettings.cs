using System.ComponentModel.DataAnnotations;

namespace Application.Common.Models.Configuration;

/// <summary>
/// Settings bound from the configuration section named by ConfigurationKey.
/// </summary>
public class EncryptionSettings
{
    /// <summary>
    /// The colon separates nested configuration sections.
    /// </summary>
    public const string ConfigurationKey = "Application:Encryption";

    /// <summary>
    /// The salt is the extra data that's added to a password before hashing it. Making it longer makes it more secure.
    /// </summary>
    [Required] [MinLength(32)] public string Salt { get; set; }

    /// <summary>
    /// The passphrase is the secret key used to encrypt and decrypt data. Make it long and random and don't share it with anyone.
    /// </summary>
    [Required] [MinLength(32)] public string PassPhrase { get; set; }
}

using System.ComponentModel.DataAnnotations;

namespace Application.Common.Models.Configuration;

/// <summary>
/// Newsletter settings. Every property is required.
/// </summary>
public class MailChimpSettings
{
    public const string ConfigurationKey = "Application:MailChimp";

    [Required] public string ApiKey { get; set; }

    [Required] public string AudienceId { get; set; }

    /// <summary>
    /// Email to fall back to when form validation fails and all form data is contained within the hidden FormData field.
    /// </summary>
    [Required]
    [EmailAddress]
    [Display(Name = "Fallback e-mail")]
    public string FallBackEmail { get; set; }
}

using Application.Common.Models;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.PublishedContent;
using Umbraco.Extensions;

namespace Application.Common.Services;

/// <summary>
/// Reads member properties and issues encrypted password reset tokens of the form
/// "username;expiryTicks".
/// </summary>
public class MemberHelperService
{
    private const string _email = "Email";
    private const string _username = "Username";
    private const string _resetPasswordToken = "resetPasswordToken";
    private readonly EncryptionService _encryptionService;
    
    public MemberHelperService(EncryptionService encryptionService)
    {
        _encryptionService = encryptionService;
    }
    
    /// <summary>
    /// Creates the reset password token parameter. Used to verify the member and compare the password reset request
    /// to the one initiated on the front website.
    /// </summary>
    /// <param name="username"></param>
    /// <param name="expiresInSeconds"></param>
    /// <returns></returns>
    public virtual string CreatePasswordResetToken(string username, int expiresInSeconds = 86400)
    {
        // The default 86400 seconds is one day; expiry uses local time and is checked against
        // local time again on validation.
        var token = $"{username};{DateTime.Now.AddSeconds(expiresInSeconds).Ticks}";
        return _encryptionService.Encrypt(token);
    }

    /// <summary>
    /// Checks whether the member reset password token and the one provided in the request are valid.
    /// </summary>
    /// <param name="member"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public virtual ValidationResult ValidatePasswordResetToken(IMember member, string token)
    {
        // Every failure, including a null member, comes back as a failed result carrying the
        // message instead of throwing.
        try
        {
            if (member is null) throw new ArgumentNullException("member");
            return ValidatePasswordResetToken(member.GetValue<string>(_resetPasswordToken), token);
        }
        catch (Exception e)
        {
            return new ValidationResult(false, e.Message);
        }
    }

    /// <summary>
    /// Checks whether the member reset password token and the one provided in the request are valid.
    /// </summary>
    /// <param name="member"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public virtual ValidationResult ValidatePasswordResetToken(IPublishedContent member, string token)
    {
        try
        {
            if (member is null) throw new ArgumentNullException("member");
            return ValidatePasswordResetToken(member.Value<string>(_resetPasswordToken), token);
        }
        catch (Exception e)
        {
            return new ValidationResult(false, e.Message);
        }
    }

    /// <summary>
    /// Checks whether the member reset password token and the one provided in the request are valid.
    /// </summary>
    /// <param name="memberToken"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    /// <exception cref="NullReferenceException"></exception>
    /// <exception cref="FormatException"></exception>
    /// <exception cref="Exception"></exception>
    public virtual ValidationResult ValidatePasswordResetToken(string memberToken, string token)
    {
        try
        {
            if (memberToken == null) throw new ArgumentNullException("memberToken");
            // Decryption and the format and expiry checks run on the supplied token; the match
            // test then compares the encrypted strings directly.
            var tokenValue = _encryptionService.Decrypt(token);
            if (tokenValue == null) throw new NullReferenceException("tokenValue");
            // Empty parts are removed, so a token with an empty username fails the two-part check.
            var tokenParts = tokenValue.Split(';', StringSplitOptions.RemoveEmptyEntries);
            if (tokenParts.Length != 2) throw new FormatException("Token has invalid format");
            if (new DateTime(Convert.ToInt64(tokenParts[1])) < DateTime.Now)
                throw new Exception("Token has expired");
            // The stored value must equal the supplied token exactly, so issuing a new token
            // invalidates the previous one.
            if (memberToken != token) throw new Exception("Token does not match");
        }
        catch (Exception e)
        {
            return new ValidationResult(false, e.Message);
        }

        return new ValidationResult(true);
    }

    public virtual string? GetEmail(IPublishedContent member) => member.Value<string>(_email, null, null, default, "");
    public virtual string? GetUsername(IPublishedContent member) => member.Value<string>(_username, null, null, default, "");
}

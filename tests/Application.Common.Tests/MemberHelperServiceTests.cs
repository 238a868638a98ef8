/*
 * Exercises password reset tokens from MemberHelperService, which encrypts them with an
 * EncryptionService made by EncryptionServiceTests.Create. As the hand-made tokens below show, a
 * token holds a user name, a semicolon and a tick count. Validation compares a supplied token with
 * the stored one and returns a ValidationResult whose message names the failure. Overloads take
 * the stored token directly, from an IMember or from published member content.
 */
using Application.Common.Models;
using Application.Common.Services;
using Moq;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Models.PublishedContent;

namespace Application.Common.Tests;

public class MemberHelperServiceTests
{
    private readonly MemberHelperService _service = new(EncryptionServiceTests.Create());

    [Fact]
    public void A_token_created_for_a_member_validates_against_the_same_stored_token()
    {
        var token = _service.CreatePasswordResetToken("jane");

        Assert.Equal(new ValidationResult(true), _service.ValidatePasswordResetToken(token, token));
    }

    [Fact]
    public void Failures_give_Success_false_with_the_codes_message()
    {
        var stored = _service.CreatePasswordResetToken("jane");
        // A negative lifetime makes the token expire before it is checked.
        var expired = _service.CreatePasswordResetToken("jane", -60);
        var otherSettings = EncryptionServiceTests.Create("another pass phrase of thirty-two chars").Encrypt("jane;" + DateTime.MaxValue.Ticks);

        Assert.Equal(new ValidationResult(false, "Token has expired"), _service.ValidatePasswordResetToken(expired, expired));
        // Two tokens for the same user differ because encryption is randomised, so a freshly made
        // one never matches the stored one.
        Assert.Equal(new ValidationResult(false, "Token does not match"),
            _service.ValidatePasswordResetToken(stored, _service.CreatePasswordResetToken("jane")));
        // Text that cannot be decrypted, including text encrypted under another pass phrase, fails
        // with tokenValue as its message.
        Assert.Equal(new ValidationResult(false, "tokenValue"), _service.ValidatePasswordResetToken(stored, "not a token"));
        Assert.Equal(new ValidationResult(false, "tokenValue"), _service.ValidatePasswordResetToken(otherSettings, otherSettings));
        // The right key and a far-future tick count, but an empty user name before the semicolon,
        // count as a bad format.
        var noUserName = EncryptionServiceTests.Create().Encrypt(";" + DateTime.MaxValue.Ticks);
        Assert.Equal(new ValidationResult(false, "Token has invalid format"), _service.ValidatePasswordResetToken(noUserName, noUserName));
        // Null arguments give a failed result with the parameter name in the message instead of
        // throwing.
        Assert.Contains("memberToken", _service.ValidatePasswordResetToken((string)null!, stored).Message);
        Assert.Contains("member", _service.ValidatePasswordResetToken((IMember)null!, stored).Message);
        Assert.False(_service.ValidatePasswordResetToken((IPublishedContent)null!, stored).Success);
    }

    [Fact]
    public void Member_overloads_read_the_stored_token_and_the_member_fields()
    {
        var token = _service.CreatePasswordResetToken("jane");
        var member = new Mock<IMember>();
        // The IMember overload reads the stored token from the resetPasswordToken property.
        member.Setup(m => m.GetValue<string>("resetPasswordToken", null, null, false)).Returns(token);
        var publishedMember = TestContent.Create(new()
        {
            ["resetPasswordToken"] = token, ["Email"] = "jane@example.com", ["Username"] = "jane"
        });

        Assert.True(_service.ValidatePasswordResetToken(member.Object, token).Success);
        Assert.True(_service.ValidatePasswordResetToken(publishedMember, token).Success);
        Assert.Equal("jane@example.com", _service.GetEmail(publishedMember));
        Assert.Equal("jane", _service.GetUsername(publishedMember));
    }
}

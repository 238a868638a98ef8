/*
 * Checks that EncryptionService output is randomised yet reversible, using settings built by
 * Create, which other test classes reuse to make services with the same or a different pass
 * phrase.
 */
using Application.Common.Models.Configuration;
using Application.Common.Services;
using Microsoft.Extensions.Options;

namespace Application.Common.Tests;

public class EncryptionServiceTests
{
    public static EncryptionService Create(string passPhrase = "a pass phrase of thirty-two chars or more")
        => new(Options.Create(new EncryptionSettings { PassPhrase = passPhrase, Salt = "a salt of at least thirty-two characters" }));

    [Fact]
    public void Encrypt_twice_gives_two_texts_that_both_decrypt_to_the_input()
    {
        var service = Create();

        var first = service.Encrypt("jane;42");
        var second = service.Encrypt("jane;42");

        // Equal inputs giving different texts shows each encryption adds its own random part.
        Assert.NotEqual(first, second);
        Assert.Equal("jane;42", service.Decrypt(first));
        Assert.Equal("jane;42", service.Decrypt(second));
    }
}

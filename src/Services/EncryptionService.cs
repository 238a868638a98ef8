using System.Security.Cryptography;
using System.Text;
using Application.Common.Models.Configuration;
using Microsoft.Extensions.Options;

namespace Application.Common.Services;

/// <summary>
/// Encrypts text with AES-GCM under a key derived from the configured PassPhrase and Salt. The
/// random nonce and the authentication tag are stored with the cipher text, Base64 encoded.
/// </summary>
public class EncryptionService
{
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private readonly Lazy<byte[]> _key;

    public EncryptionService(IOptions<EncryptionSettings> encryptionSettings)
    {
        var settings = encryptionSettings.Value;
        _key = new Lazy<byte[]>(() => Rfc2898DeriveBytes.Pbkdf2(settings.PassPhrase,
            Encoding.UTF8.GetBytes(settings.Salt), 100_000, HashAlgorithmName.SHA256, 32));
    }

    public virtual string Encrypt(string plainText)
    {
        var plainBytes = Encoding.UTF8.GetBytes(plainText);
        var data = new byte[NonceSize + TagSize + plainBytes.Length];
        var nonce = data.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);

        using var aes = new AesGcm(_key.Value, TagSize);
        aes.Encrypt(nonce, plainBytes, data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize));

        return Convert.ToBase64String(data);
    }

    /// <summary>
    /// Null for text that was not made by Encrypt with the same settings.
    /// </summary>
    public virtual string? Decrypt(string cipherText)
    {
        try
        {
            var data = Convert.FromBase64String(cipherText);
            var plainBytes = new byte[data.Length - NonceSize - TagSize];

            using var aes = new AesGcm(_key.Value, TagSize);
            aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plainBytes);

            return Encoding.UTF8.GetString(plainBytes);
        }
        catch (Exception e) when (e is FormatException or CryptographicException or OverflowException or ArgumentException)
        {
            return null;
        }
    }
}

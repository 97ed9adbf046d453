/*
 * Encrypts and decrypts UTF-8 text with AES-256-GCM, and derives keys and password hashes from
 * passwords through BackupCryptoService.DeriveKey. Encrypt emits one buffer laid out as a 12-byte
 * nonce, the ciphertext and a 16-byte tag, and Decrypt splits that same layout apart, so the two
 * must stay in step. Keys must be exactly 32 bytes, and salts from GenerateSalt are 16 bytes.
 * HashPassword and VerifyPassword use the same derivation parameters, so a stored hash verifies
 * only while those parameters stay unchanged.
 */
using System.Security.Cryptography;
using System.Text;

namespace Norrolia.Core.Services;

public sealed class CryptoService : ICryptoService
{
    private const int NonceBytes = 12;   // 96-bit nonce per NIST for AES-GCM
    private const int TagBytes = 16;     // 128-bit tag
    private const int KeyBytes = 32;     // 256-bit key
    private const int SaltBytes = 16;    // 128-bit salt

    /// <summary>
    /// Empty text is rejected, which is why Decrypt demands at least one ciphertext byte; e.g. "hi"
    /// gives 2 cipher bytes and a 12 + 2 + 16 = 30-byte result.
    /// </summary>
    public byte[] Encrypt(string plainText, byte[] key)
    {
        if (string.IsNullOrEmpty(plainText))
            throw new ArgumentException("Plain text cannot be null or empty.", nameof(plainText));
        ValidateKey(key);

        byte[]? plainBytes = null;
        // A fresh random nonce per call keeps one key from being used twice with the same nonce,
        // and it travels in front of the ciphertext so Decrypt can recover it.
        byte[] nonce = new byte[NonceBytes];
        byte[] tag = new byte[TagBytes];
        byte[]? cipherBytes = null;

        try
        {
            // Generate cryptographically secure nonce using RandomNumberGenerator (not ProtectedData)
            RandomNumberGenerator.Fill(nonce);

            plainBytes = Encoding.UTF8.GetBytes(plainText);
            cipherBytes = new byte[plainBytes.Length];

            // Prefer stream-style API: plaintext in, ciphertext out, tag separate
            using var aesGcm = new AesGcm(key, TagBytes);
            aesGcm.Encrypt(nonce, plainBytes, cipherBytes, tag);

            // Combine: nonce || cipher || tag
            byte[] combined = new byte[NonceBytes + cipherBytes.Length + TagBytes];
            // These offsets define the format: nonce at 0, ciphertext at 12, tag at 12 plus the
            // ciphertext length.
            Buffer.BlockCopy(nonce, 0, combined, 0, NonceBytes);
            Buffer.BlockCopy(cipherBytes, 0, combined, NonceBytes, cipherBytes.Length);
            Buffer.BlockCopy(tag, 0, combined, NonceBytes + cipherBytes.Length, TagBytes);

            return combined;
        }
        finally
        {
            // Zero sensitive data before returning (GC may otherwise read it)
            if (plainBytes != null) Array.Clear(plainBytes, 0, plainBytes.Length);
            Array.Clear(nonce, 0, nonce.Length);
            Array.Clear(tag, 0, tag.Length);
            if (cipherBytes != null) Array.Clear(cipherBytes, 0, cipherBytes.Length);
        }
    }

    public string Decrypt(byte[] cipherText, byte[] key)
    {
        // The minimum of 29 bytes is 12 nonce bytes, 16 tag bytes and one ciphertext byte.
        if (cipherText == null || cipherText.Length < NonceBytes + TagBytes + 1)
            throw new ArgumentException("Invalid cipher text (too short or null).", nameof(cipherText));
        ValidateKey(key);

        byte[] nonce = new byte[NonceBytes];
        byte[] tag = new byte[TagBytes];
        byte[]? plainBytes = null;
        byte[]? cipherBytes = null;

        try
        {
            // The ciphertext is whatever lies between nonce and tag; e.g. a 30-byte input gives 30
            // - 12 - 16 = 2 bytes, and the plaintext buffer gets the same size because GCM does
            // not change the length.
            int ciphertextLength = cipherText.Length - NonceBytes - TagBytes;
            cipherBytes = new byte[ciphertextLength];
            plainBytes = new byte[ciphertextLength];

            // Extract nonce || cipher || tag
            Buffer.BlockCopy(cipherText, 0, nonce, 0, NonceBytes);
            Buffer.BlockCopy(cipherText, NonceBytes, cipherBytes, 0, ciphertextLength);
            Buffer.BlockCopy(cipherText, NonceBytes + ciphertextLength, tag, 0, TagBytes);

            using var aesGcm = new AesGcm(key, TagBytes);
            // AesGcm.Decrypt throws a CryptographicException when the tag does not match, as with
            // a wrong key or altered bytes; it is not caught here, so callers get it after the
            // finally block has cleared the buffers.
            aesGcm.Decrypt(nonce, cipherBytes, tag, plainBytes);

            return Encoding.UTF8.GetString(plainBytes);
        }
        finally
        {
            Array.Clear(nonce, 0, nonce.Length);
            Array.Clear(tag, 0, tag.Length);
            if (cipherBytes != null) Array.Clear(cipherBytes, 0, cipherBytes.Length);
            if (plainBytes != null) Array.Clear(plainBytes, 0, plainBytes.Length);
        }
    }

    public byte[] DeriveKey(string masterPassword, byte[] salt)
    {
        if (string.IsNullOrEmpty(masterPassword))
            throw new ArgumentException("Master password cannot be null or empty.", nameof(masterPassword));
        // Salts shorter than 16 bytes are rejected, but longer ones pass through unchanged.
        if (salt == null || salt.Length < SaltBytes)
            throw new ArgumentException($"Salt must be at least {SaltBytes} bytes.", nameof(salt));

        // Argon2id password hashing standard.
        return BackupCryptoService.DeriveKey(masterPassword, salt, memorySize: 131072, iterations: 3, parallelism: 1);
    }

    public byte[] GenerateSalt()
    {
        // RandomNumberGenerator.Fill is AOT-safe (no JIT-dependent reflection).
        var salt = new byte[SaltBytes];
        RandomNumberGenerator.Fill(salt);
        return salt;
    }

    public string HashPassword(string password, byte[] salt)
    {
        if (string.IsNullOrEmpty(password))
            throw new ArgumentException("Password cannot be null or empty.", nameof(password));
        if (salt == null || salt.Length < SaltBytes)
            throw new ArgumentException($"Salt must be at least {SaltBytes} bytes.", nameof(salt));

        byte[]? derivedKey = null;
        byte[]? hashBytes = null;

        try
        {
            // Derive key via Argon2id, then hash with SHA256 for storage
            derivedKey = BackupCryptoService.DeriveKey(password, salt, memorySize: 131072, iterations: 3, parallelism: 1);
            // The derived key is hashed once more with SHA-256, so the stored value is a
            // 44-character Base64 string of 32 bytes rather than the key itself.
            hashBytes = SHA256.HashData(derivedKey);
            return Convert.ToBase64String(hashBytes);
        }
        finally
        {
            if (derivedKey != null) Array.Clear(derivedKey, 0, derivedKey.Length);
            if (hashBytes != null) Array.Clear(hashBytes, 0, hashBytes.Length);
        }
    }

    public bool VerifyPassword(string password, string hash, byte[] salt)
    {
        if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(hash))
            return false;
        if (salt == null || salt.Length < SaltBytes)
            return false;

        byte[]? hashBytes = null;
        byte[]? computedHashBytes = null;

        try
        {
            // A stored hash that is not valid Base64 throws FormatException here, which the catch
            // turns into false; FixedTimeEquals also yields false when the decoded lengths differ.
            hashBytes = Convert.FromBase64String(hash);
            // HashPassword allocates its own buffers internally and clears them; we convert the returned string to bytes for comparison.
            computedHashBytes = Convert.FromBase64String(HashPassword(password, salt));

            // Constant-time comparison
            return CryptographicOperations.FixedTimeEquals(hashBytes, computedHashBytes);
        }
        catch (FormatException)
        {
            return false;
        }
        finally
        {
            if (hashBytes != null) Array.Clear(hashBytes, 0, hashBytes.Length);
            if (computedHashBytes != null) Array.Clear(computedHashBytes, 0, computedHashBytes.Length);
        }
    }

    private static void ValidateKey(byte[] key)
    {
        if (key == null || key.Length != KeyBytes)
            throw new ArgumentException($"Encryption key must be {KeyBytes} bytes (AES-256).", nameof(key));
    }
}

using System.Security.Cryptography;
using Norrolia.Core.Services;
using Xunit;

namespace Norrolia.Core.Tests;

public class VaultServiceTests : IDisposable
{
    private const string StrongPassword = "Tr0ub4dor&3Xyz!";

    /// <summary>
    /// HasUltimateAccess is static and shared by every test. xUnit builds a new instance per test
    /// and disposes it afterwards, so resetting it here keeps one test's grant from leaking into
    /// the next.
    /// </summary>
    public void Dispose() => VaultService.HasUltimateAccess = null;

    [Fact]
    public void SetupIsRefusedWithoutUltimateAccess()
    {
        // HasUltimateAccess is left null here, so setup must be refused even with a valid,
        // matching password.
        using var vault = new VaultService(new CryptoService());

        var result = vault.SetupMasterPassword(StrongPassword, StrongPassword);

        Assert.False(result.Success);
        Assert.False(vault.IsVaultConfigured);
    }

    [Fact]
    public void SetupRefusesBadPasswordsThenCreatesTheVaultUnlockedOnce()
    {
        VaultService.HasUltimateAccess = () => true;
        using var vault = new VaultService(new CryptoService());

        Assert.Equal("Définissez d'abord un mot de passe maître.", vault.SetupMasterPassword("", "").ErrorMessage);
        Assert.Equal("Les mots de passe ne correspondent pas.", vault.SetupMasterPassword(StrongPassword, StrongPassword + "x").ErrorMessage);
        Assert.Equal("Le mot de passe est trop faible.", vault.SetupMasterPassword("court", "court").ErrorMessage);
        // None of the refused attempts may create a vault.
        Assert.False(vault.IsVaultConfigured);

        var result = vault.SetupMasterPassword(StrongPassword, StrongPassword);

        Assert.True(result.Success);
        Assert.False(string.IsNullOrEmpty(result.PasswordHash));
        Assert.Equal(16, Convert.FromBase64String(result.SaltBase64!).Length);
        Assert.True(vault.IsUnlocked);
        Assert.Equal(32, vault.GetDerivedKey()!.Length);
        // Setup succeeds only once. A second call is refused even with valid input.
        Assert.Equal("Un coffre-fort existe déjà.", vault.SetupMasterPassword(StrongPassword, StrongPassword).ErrorMessage);
    }

    [Fact]
    public void StoredVaultUnlocksWithTheRightPasswordOnlyAndItsKeyDecrypts()
    {
        var crypto = new CryptoService();
        var salt = crypto.GenerateSalt();
        var hash = crypto.HashPassword(StrongPassword, salt);
        using var vault = new VaultService(crypto);
        vault.Initialize(hash, Convert.ToBase64String(salt));
        int locks = 0;
        vault.VaultLocked += (_, _) => locks++;

        Assert.True(vault.IsVaultConfigured);
        // A failed unlock must not expose a key.
        Assert.False(vault.Unlock("Mauvais-mot-de-passe-1"));
        Assert.Null(vault.GetDerivedKey());
        Assert.True(vault.Unlock(StrongPassword));

        var key = vault.GetDerivedKey()!;
        var cipher = crypto.Encrypt("IBAN FR76 3000 6000 0112 3456 7890 189", key);
        Assert.Equal("IBAN FR76 3000 6000 0112 3456 7890 189", crypto.Decrypt(cipher, key));
        Assert.ThrowsAny<CryptographicException>(() => crypto.Decrypt(cipher, new byte[32]));

        vault.Lock();
        Assert.False(vault.IsUnlocked);
        Assert.Null(vault.GetDerivedKey());
        // Lock raises VaultLocked once.
        Assert.Equal(1, locks);
    }

    [Fact]
    public void InitializeWithoutHashOrSaltLeavesTheVaultUnconfigured()
    {
        using var vault = new VaultService(new CryptoService());
        // A hash without a salt counts as unconfigured, so unlocking fails.
        vault.Initialize("hash", null);

        Assert.False(vault.IsVaultConfigured);
        Assert.False(vault.Unlock(StrongPassword));
    }
}

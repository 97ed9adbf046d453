/*
 * Holds a vault's master-password state and, while the vault is unlocked, a derived key, with all
 * of it guarded by one lock. Initialize loads a stored hash and salt, and SetupMasterPassword
 * creates them once. SetupMasterPassword and Unlock both derive the key, mark the vault unlocked
 * and arm a one-shot auto-lock timer. ResetActivityTimer restarts that countdown, and expiry, Lock
 * or Dispose zeroes the key. VaultUnlocked and VaultLocked are raised after the lock is released.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Norrolia.Core.Services;

public sealed class VaultService : IVaultService, IDisposable
{
    /// <summary>
    /// This delegate is static, so one access check is shared by every instance.
    /// SetupMasterPassword refuses setup while it is null or returns false.
    /// </summary>
    private static Func<bool>? _hasUltimateAccess;

    public static Func<bool>? HasUltimateAccess
    {
        get => _hasUltimateAccess;
        set => _hasUltimateAccess = value;
    }

    private readonly ICryptoService _cryptoService;
    private readonly object _syncRoot = new();

    private string? _passwordHash;
    private byte[]? _salt;
    private bool _isVaultConfigured;
    private bool _isUnlocked;
    /// <summary>
    /// The key is present only while unlocked, and Lock zeroes it in place before dropping it.
    /// </summary>
    private byte[]? _derivedKey;

    private TimeSpan _autoLockTimeout = TimeSpan.FromMinutes(2);
    private Timer? _autoLockDebounce;
    private static readonly TimeSpan s_never = Timeout.InfiniteTimeSpan;

    private bool _disposed;

    public VaultService(ICryptoService cryptoService)
    {
        _cryptoService = cryptoService ?? throw new ArgumentNullException(nameof(cryptoService));
        // The timer is created disabled, with infinite due time and period. Change later arms it
        // as a one-shot countdown whose expiry calls Lock on a thread-pool thread.
        _autoLockDebounce = new Timer(_ => AutoLockTimerCallback(null), null, s_never, s_never);
    }

    public bool IsVaultConfigured
    {
        get { lock (_syncRoot) return _isVaultConfigured; }
    }

    public bool IsUnlocked
    {
        get { lock (_syncRoot) return _isUnlocked; }
    }

    public bool IsWindowsHelloEnabled => false;

    public event EventHandler? VaultUnlocked;
    public event EventHandler? VaultLocked;

    public void Initialize(string? storedHash, string? storedSaltBase64)
    {
        lock (_syncRoot)
        {
            ThrowIfDisposed();
            // Both values must be non-empty for the vault to count as configured, and otherwise
            // the stored credentials are cleared. An invalid Base64 salt throws FormatException.
            if (!string.IsNullOrEmpty(storedHash) && !string.IsNullOrEmpty(storedSaltBase64))
            {
                _passwordHash = storedHash;
                _salt = Convert.FromBase64String(storedSaltBase64);
                _isVaultConfigured = true;
            }
            else
            {
                _passwordHash = null;
                _salt = null;
                _isVaultConfigured = false;
            }
        }
    }

    public VaultSetupResult SetupMasterPassword(string password, string confirmPassword)
    {
        ThrowIfDisposed();

        // These checks read only the arguments and the static access delegate, so they run before
        // the lock is taken.
        if (!(HasUltimateAccess?.Invoke() ?? false))
        {
            return new VaultSetupResult
            {
                Success = false,
                ErrorMessage = "Connexion au coffre fort verrouillée Connectez vous à votre compte puis à Pro ultimate avant d'en faire une!"
            };
        }

        if (string.IsNullOrEmpty(password))
        {
            return new VaultSetupResult
            {
                Success = false,
                ErrorMessage = "Définissez d'abord un mot de passe maître."
            };
        }

        if (password != confirmPassword)
        {
            return new VaultSetupResult
            {
                Success = false,
                ErrorMessage = "Les mots de passe ne correspondent pas."
            };
        }

        if (PasswordStrengthEvaluator.Evaluate(password) == PasswordStrength.Faible)
        {
            return new VaultSetupResult
            {
                Success = false,
                ErrorMessage = "Le mot de passe est trop faible."
            };
        }

        byte[] saltBytes;
        string hash;
        VaultSetupResult finalResult;

        lock (_syncRoot)
        {
            // This check runs under the lock so that two concurrent setups cannot both create a
            // vault.
            if (_isVaultConfigured)
            {
                return new VaultSetupResult
                {
                    Success = false,
                    ErrorMessage = "Un coffre-fort existe déjà."
                };
            }

            saltBytes = _cryptoService.GenerateSalt();
            hash = _cryptoService.HashPassword(password, saltBytes);

            var saltBase64 = Convert.ToBase64String(saltBytes);

            _passwordHash = hash;
            _salt = saltBytes;
            _isVaultConfigured = true;

            // Setup leaves the vault unlocked with its key derived. The returned hash and Base64
            // salt are the inputs Initialize expects on a later start.
            _derivedKey = _cryptoService.DeriveKey(password, saltBytes);
            _isUnlocked = true;

            ResetTimerLocked();

            finalResult = new VaultSetupResult
            {
                Success = true,
                PasswordHash = hash,
                SaltBase64 = saltBase64
            };
        }

        VaultUnlocked?.Invoke(this, EventArgs.Empty);
        return finalResult;
    }

    public bool Unlock(string password)
    {
        ThrowIfDisposed();

        if (string.IsNullOrEmpty(password))
        {
            return false;
        }

        bool raisedEvent = false;

        lock (_syncRoot)
        {
            if (!_isVaultConfigured)
            {
                return false;
            }

            // An already unlocked vault returns true without checking the password and without
            // raising VaultUnlocked again.
            if (_isUnlocked)
            {
                return true;
            }

            // This point is reached only when the vault is configured. Initialize and
            // SetupMasterPassword set the hash and salt whenever they mark it configured.
            if (!_cryptoService.VerifyPassword(password, _passwordHash!, _salt!))
            {
                return false;
            }

            _derivedKey = _cryptoService.DeriveKey(password, _salt!);
            _isUnlocked = true;
            ResetTimerLocked();
            raisedEvent = true;
        }

        if (raisedEvent)
        {
            VaultUnlocked?.Invoke(this, EventArgs.Empty);
        }

        return true;
    }

    public void Lock()
    {
        bool raisedEvent = false;
        lock (_syncRoot)
        {
            // Locking an already locked vault changes nothing and raises no event.
            if (_isUnlocked)
            {
                raisedEvent = true;
                ClearDerivedKeyLocked();
                _isUnlocked = false;
                StopTimerLocked();
            }
        }
        
        if (raisedEvent)
        {
            VaultLocked?.Invoke(this, EventArgs.Empty);
        }
    }

    public Task<bool> EnableWindowsHelloAsync(string password)
    {
        ThrowIfDisposed();
        return Task.FromResult(false);
    }

    public void DisableWindowsHello()
    {
    }

    public Task<bool> TryUnlockWithWindowsHelloAsync()
    {
        ThrowIfDisposed();
        return Task.FromResult(false);
    }

    public void UpdateAutoLockTimeout(int minutes)
    {
        lock (_syncRoot)
        {
            ThrowIfDisposed();
            // The timeout is clamped to 1–60 minutes, so 0 becomes 1 and 90 becomes 60. A running
            // countdown restarts with the new length.
            if (minutes < 1) minutes = 1;
            if (minutes > 60) minutes = 60;
            _autoLockTimeout = TimeSpan.FromMinutes(minutes);
            if (_isUnlocked && !_disposed)
            {
                _autoLockDebounce?.Change(_autoLockTimeout, s_never);
            }
        }
    }

    public void ResetActivityTimer()
    {
        lock (_syncRoot)
        {
            // Each call pushes auto-lock back by the full timeout. While the vault is locked or
            // disposed, the call does nothing and does not throw.
            if (_isUnlocked && !_disposed)
            {
                _autoLockDebounce?.Change(_autoLockTimeout, s_never);
            }
        }
    }

    public byte[]? GetDerivedKey()
    {
        lock (_syncRoot)
        {
            ThrowIfDisposed();
            if (!_isUnlocked || _derivedKey == null)
            {
                return null;
            }

            // The caller gets a copy, so it can clear or change it without touching the stored
            // key. Lock zeroing the stored array leaves existing copies intact.
            var copy = new byte[_derivedKey.Length];
            Buffer.BlockCopy(_derivedKey, 0, copy, 0, _derivedKey.Length);
            return copy;
        }
    }

    public void Dispose()
    {
        // _disposed is set before Lock, so a timer callback that fires meanwhile skips its own
        // Lock. Lock still zeroes the key here and raises VaultLocked if the vault was unlocked.
        // Afterwards Initialize, SetupMasterPassword, Unlock, UpdateAutoLockTimeout and
        // GetDerivedKey throw ObjectDisposedException.
        if (_disposed) return;
        _disposed = true;
        Lock();
        _autoLockDebounce?.Dispose();
        _autoLockDebounce = null;
        if (_salt != null)
        {
            Array.Clear(_salt, 0, _salt.Length);
            _salt = null;
        }

        _passwordHash = null;
    }

    private void AutoLockTimerCallback(object? state)
    {
        if (!_disposed)
        {
            Lock();
        }
    }

    /// <summary>
    /// Every caller of a helper ending in Locked holds _syncRoot. This helper arms one countdown of
    /// the current timeout, with no repeat.
    /// </summary>
    private void ResetTimerLocked()
    {
        if (_autoLockDebounce != null)
        {
            _autoLockDebounce.Change(_autoLockTimeout, s_never);
        }
    }

    private void StopTimerLocked()
    {
        _autoLockDebounce?.Change(s_never, s_never);
    }

    private void ClearDerivedKeyLocked()
    {
        if (_derivedKey != null)
        {
            Array.Clear(_derivedKey, 0, _derivedKey.Length);
            _derivedKey = null;
        }
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(VaultService));
        }
    }
}

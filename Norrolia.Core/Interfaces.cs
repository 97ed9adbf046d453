/*
 * Declares the contracts for text encryption and password hashing, for storing clips, images,
 * snippets and vault settings, and for the vault's lock lifecycle. The vault service reports its
 * state through flags and two events, and hands out key bytes through GetDerivedKey.
 * GetVaultConfig returns a nullable hash and Base64 salt pair, the same shape that
 * IVaultService.Initialize accepts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrolia.Core.Models;
using Norrolia.Core.Services;
using Norrolia.Core.ViewModels;

namespace Norrolia.Core
{
    /// <summary>
    /// Cryptography service interface.
    /// </summary>
    public interface ICryptoService
    {
        byte[] Encrypt(string plainText, byte[] key);
        string Decrypt(byte[] cipherText, byte[] key);
        /// <summary>
        /// The salt is raw bytes here, while the database side stores it as Base64 text, so callers
        /// convert between the two forms.
        /// </summary>
        byte[] DeriveKey(string masterPassword, byte[] salt);
        byte[] GenerateSalt();
        string HashPassword(string password, byte[] salt);
        bool VerifyPassword(string password, string hash, byte[] salt);
    }

    /// <summary>
    /// Database service interface for clip history management.
    /// </summary>
    public interface IDatabaseService
    {
        void InitializeDatabase();
        void AddClip(string content, bool isSensitive = false, string sensitiveType = "");
        void SecureExistingClip(int clipId, string clearContent);
        List<ClipItem> GetAllClips();
        List<ClipItem> GetClipsForQuickPaste();
        List<ClipItem> GetClipsForSearch();
        void DeleteClip(int id);
        void TogglePinClip(int id, bool isPinned);
        void ClearAllClips();
        /// <summary>
        /// GetVaultConfig returns nullable members, so callers must handle a vault that was never
        /// configured.
        /// </summary>
        void SaveVaultConfig(string passwordHash, string saltBase64);
        (string? passwordHash, string? saltBase64) GetVaultConfig();
        void DeleteVaultAndContents();
        int EncryptExistingClips();
        void AddSnippet(string title, string shortcut, string content);
        void UpdateSnippet(int id, string title, string shortcut, string content);
        void DeleteSnippet(int id);
        List<SnippetItem> GetAllSnippets();

        /// <summary>
        /// Pages are set by offset and limit; for example, offset 50 with limit 25 asks for the
        /// third page of 25 clips.
        /// </summary>
        List<ClipItem> GetClipsPaged(int offset, int limit);
        int GetUnpinnedClipsCount();
        int CountEncryptedClips();
        int CountSecureNotes();

        // ═══ Image support ═══
        void AddImageClip(byte[] pngData, byte[] thumbnail, int width, int height, string imageHash);
        /// <summary>
        /// The nullable return means callers must handle getting no image bytes back.
        /// </summary>
        byte[]? GetImageData(int clipId);

        // ═══ Export/Import ═══
        List<ClipItem> GetClipsForBackup();
        List<Services.BackupImage> GetImagesForBackup();
        /// <summary>
        /// Accepts the same list types that the two backup getters return, so a backup can be
        /// restored in one call.
        /// </summary>
        void RestoreFromBackup(List<ClipItem> clips, List<SnippetItem> snippets, List<Services.BackupImage> images, bool replaceImages);
    }

    /// <summary>
    /// Vault lifecycle management - password, unlock, lock, auto-lock timer.
    /// </summary>
    public interface IVaultService : IDisposable
    {
        bool IsVaultConfigured { get; }
        bool IsUnlocked { get; }
        bool IsWindowsHelloEnabled { get; }

        event EventHandler? VaultUnlocked;
        event EventHandler? VaultLocked;

        void Initialize(string? storedHash, string? storedSaltBase64);
        VaultSetupResult SetupMasterPassword(string password, string confirmPassword);
        bool Unlock(string password);
        void Lock();
        Task<bool> EnableWindowsHelloAsync(string password);
        void DisableWindowsHello();
        Task<bool> TryUnlockWithWindowsHelloAsync();
        void UpdateAutoLockTimeout(int minutes);
        void ResetActivityTimer();
        /// <summary>
        /// Returns key bytes in the form that Encrypt and Decrypt take as their key argument.
        /// </summary>
        byte[] GetDerivedKey();
    }
}

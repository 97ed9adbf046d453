using System.Text;
using Norrolia.Core.Models;
using Norrolia.Core.Services;
using Xunit;
using static Norrolia.Core.Services.BackupCryptoService;

namespace Norrolia.Core.Tests;

public class VaultBackupServiceTests
{
    private const string Password = "phrase de passe";

    private static readonly SecureNote[] Notes =
    [
        new() { Title = "Banque", Content = "FR7630006000011234567890189", Category = SecureNoteCategory.IBAN,
                CreatedAt = new DateTime(2024, 5, 1, 10, 30, 0, DateTimeKind.Local) },
        new() { Title = "Wi-Fi", Content = "maison-1234", Category = SecureNoteCategory.CodeWiFi,
                CreatedAt = new DateTime(2023, 12, 24, 18, 0, 0, DateTimeKind.Local) },
    ];

    [Fact]
    public void NotesComeBackWithTitleContentCategoryAndTime()
    {
        var root = VaultBackupService.ParseAndValidate(VaultBackupService.BuildVaultBackupBytes(Notes, Password), Password);
        var notes = VaultBackupService.ToSecureNotes(root.Notes);

        Assert.Equal(VaultBackupRoot.CanonicalKind, root.Kind);
        Assert.Equal(
            Notes.Select(n => (n.Title, n.Content, n.Category, n.CreatedAt)),
            notes.Select(n => (n.Title, n.Content, n.Category, n.CreatedAt)));
    }

    [Fact]
    public void WrongPasswordAndForeignFilesAreRefused()
    {
        var bytes = VaultBackupService.BuildVaultBackupBytes(Notes, Password);
        var foreignKind = Pack(Encoding.UTF8.GetBytes("{\"Kind\":\"Autre.Backup\",\"Schema\":1,\"Notes\":[]}"), Password);

        Assert.Equal(BackupError.MauvaisMotDePasseOuCorrompu,
            Assert.Throws<BackupException>(() => VaultBackupService.ParseAndValidate(bytes, "autre")).Error);
        Assert.Equal(BackupError.PasNotreFichier,
            Assert.Throws<BackupException>(() => VaultBackupService.ParseAndValidate(Encoding.UTF8.GetBytes(new string('x', 80)), Password)).Error);
        Assert.Equal(BackupError.PasNotreFichier,
            Assert.Throws<BackupException>(() => VaultBackupService.ParseAndValidate(foreignKind, Password)).Error);
    }

    [Fact]
    public void MaskedNoteIsRefused()
    {
        SecureNote[] notes = [Notes[0], new() { Title = "Masquée", Content = "●●●●●●●●" }];

        Assert.Throws<InvalidOperationException>(() => VaultBackupService.BuildVaultBackupBytes(notes, Password));
    }

    [Fact]
    public void NullCategoryFallsBackToConfidentialNoteAndNullNotesAreSkipped()
    {
        var notes = VaultBackupService.ToSecureNotes([new VaultBackupNote { Title = "t", Content = "c", Category = null! }, null!]);

        Assert.Equal(SecureNoteCategory.NoteConfidentielle, Assert.Single(notes).Category);
    }
}

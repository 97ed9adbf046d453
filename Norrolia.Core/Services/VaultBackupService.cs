/*
 * Converts notes to and from an encrypted backup. BuildVaultBackupBytes refuses masked notes, maps
 * the rest into a VaultBackupRoot, serializes it to compact UTF-8 JSON and passes the bytes with
 * the password to BackupCryptoService.Pack, and WriteVaultBackupFile stores the result.
 * ParseAndValidate reverses this through BackupCryptoService.Unpack and checks kind and schema.
 * ToSecureNotes then turns the stored notes back into SecureNote objects, and both directions
 * share one JSON options instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Norrolia.Core.Models;

namespace Norrolia.Core.Services;

/// <summary>
/// Construit ou valide les bytes de sauvegarde chiffrée d’un coffre.
/// </summary>
public sealed partial class VaultBackupService
{
    /// <summary>
    /// Serialization and deserialization both use this instance, so a backup is read with the
    /// settings it was written with. Never keeps null properties in the output.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptionsInternal = new()
    {
        WriteIndented = false,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.Never
    };

    /// <summary>
    /// Chiffre les notes en mémoire vers des bytes de fichier sauvegarde <c>.bin</c>.
    /// </summary>
    public static byte[] BuildVaultBackupBytes(IReadOnlyList<SecureNote> notes, string? password)
    {
        ArgumentNullException.ThrowIfNull(notes);
        if (string.IsNullOrEmpty(password))
            throw new ArgumentException("Nécessaire pour sauvegarder.", nameof(password));
        // A first pass runs so that a masked note aborts before any backup object is built. Null
        // entries are skipped here and again when mapping.
        foreach (var note in notes)
        {
            if (note is null)
                continue;
            if (note.Content == MaskedCredentialIndicator)
                throw new InvalidOperationException("Le contenu est masqué ; impossible d'exporter en clair dans cet état.");
        }

        // ParseAndValidate checks Kind and Schema on import. AppVersion falls back to an empty
        // string when the assembly has no version.
        var root = new VaultBackupRoot
        {
            Kind = VaultBackupRoot.CanonicalKind,
            Schema = 1,
            CreatedUtc = DateTime.UtcNow.ToString("O", CultureInfo.InvariantCulture),
            AppVersion = typeof(VaultBackupService).Assembly.GetName().Version?.ToString() ?? string.Empty
        };
        foreach (var note in notes)
        {
            if (note is null)
                continue;
            // A null title or content is stored as an empty string. The creation time is converted
            // to UTC and written in round-trip "O" format, which ParseUtcOrLocal reads back.
            root.Notes.Add(
                new VaultBackupNote
                {
                    Title = note.Title ?? string.Empty,
                    Content = note.Content ?? string.Empty,
                    Category = SecureNote.CategoryToString(note.Category),
                    CreatedAtUtc = note.CreatedAt.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture)
                });
        }

        var jsonBytes = JsonSerializer.SerializeToUtf8Bytes(root, JsonSerializerOptionsInternal);
        return BackupCryptoService.Pack(jsonBytes, password);
    }

    public static void WriteVaultBackupFile(string destinationPath, byte[] fileBytes)
    {
        if (string.IsNullOrWhiteSpace(destinationPath))
            throw new ArgumentException("Chemin invalide.", nameof(destinationPath));
        // The bytes are written to a sibling ".tmp" file first and then moved over the
        // destination, so an existing backup is replaced only after the new bytes are fully
        // written.
        var temp = destinationPath + ".tmp";
        File.WriteAllBytes(temp, fileBytes);
        File.Move(temp, destinationPath, overwrite: true);
    }

    /// <summary>
    /// Déchiffre et parse le contenu ; jette <see cref="BackupCryptoService.BackupException"/> si illisible
    /// ou de schéma non pris en charge.
    /// </summary>
    public static VaultBackupRoot ParseAndValidate(byte[] fileBytes, string password)
    {
        var inner = BackupCryptoService.Unpack(fileBytes, password);
        VaultBackupRoot? root;
        // Any exception from the deserializer becomes the same wrong-password-or-corrupt error
        // that a failed unpack reports.
        try
        {
            root = JsonSerializer.Deserialize<VaultBackupRoot>(inner, JsonSerializerOptionsInternal);
        }
        catch (Exception)
        {
            throw new BackupCryptoService.BackupException(
                BackupCryptoService.BackupError.MauvaisMotDePasseOuCorrompu,
                "Des échanges de données du blob privé n'aboutissent pas.");
        }
        if (root == null)
            throw new BackupCryptoService.BackupException(
                BackupCryptoService.BackupError.MauvaisMotDePasseOuCorrompu,
                "Tu écraves l'état à un fichier vide ou non sérialisé.");
        // A Kind that differs from CanonicalKind, including a null one, is rejected as not our
        // file before the schema is examined.
        if (!string.Equals(root.Kind, VaultBackupRoot.CanonicalKind, StringComparison.Ordinal))
            throw new BackupCryptoService.BackupException(
                BackupCryptoService.BackupError.PasNotreFichier,
                "Des métadonnées Norrolia Backup incompatibles.");

        // A missing notes array becomes an empty list, so callers can enumerate Notes without a
        // null check. Schema 1 and lower pass, and anything above is refused.
        root.Notes ??= [];
        if (root.Schema > 1)
            throw new BackupCryptoService.BackupException(
                BackupCryptoService.BackupError.VersionTropRecente,
                "Cette version app doit de peu manquer du schéma (Schema) ; D'autres changements en coulisse.");

        return root;
    }

    public static List<SecureNote> ToSecureNotes(IEnumerable<VaultBackupNote>? notes)
    {
        var list = new List<SecureNote>();
        // A null sequence yields an empty list. Null entries are skipped, and a missing category
        // falls back to NoteConfidentielle.
        if (notes == null)
            return list;
        foreach (var n in notes)
        {
            if (n is null)
                continue;
            list.Add(
                new SecureNote
                {
                    Title = n.Title ?? string.Empty,
                    Content = n.Content ?? string.Empty,
                    Category = SecureNote.ParseCategory(n.Category ?? SecureNote.CategoryToString(SecureNoteCategory.NoteConfidentielle)),
                    CreatedAt = ParseUtcOrLocal(n.CreatedAtUtc)
                });
        }
        return list;
    }

    private static DateTime ParseUtcOrLocal(string? iso)
    {
        // With RoundtripKind, a string ending in Z parses as UTC and is shifted to local time.
        // Null or unparsable input yields the current local time.
        if (DateTime.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var d))
            return d.ToLocalTime();
        return DateTime.Now;
    }
}

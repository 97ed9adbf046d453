/*
 * A stored secret with a title, content and category; the category decides how the content is
 * masked for display and which icon and French label are shown. ParseCategory and CategoryToString
 * map the enum to and from uppercase database codes and are inverses for the nine named
 * categories. Matching is exact and case-sensitive, so "iban" or an unknown code falls back to
 * MotDePasse, as does an unnamed enum value. Content is stored as given; masking happens only when
 * MaskedContent is read.
 */
namespace Norrolia.Core.Models;

public class SecureNote
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    /// <summary>
    /// Local time, not UTC.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    /// <summary>
    /// With this default, a new note is masked as plain dots until another category is set.
    /// </summary>
    public SecureNoteCategory Category { get; set; } = SecureNoteCategory.MotDePasse;

    /// <summary>
    /// Retourne une version masquée du contenu suivant la catégorie.
    /// </summary>
    public string MaskedContent
    {
        get
        {
            // An empty or null note still shows four dots, so it looks like a short secret rather
            // than a blank entry.
            if (string.IsNullOrEmpty(Content))
                return "●●●●";

            // Password, crypto token, Wi-Fi and confidential categories show one dot per
            // character, capped at 16, so a 30-character password shows 16 dots. CleApi and
            // LicenceLogiciel keep the first and last four characters when longer than 8:
            // "abcd1234wxyz" gives "abcd…wxyz". IBAN works the same way with a spaced middle:
            // "FR7612345678" gives "FR76 ···· 5678". CarteBancaire keeps the last four when longer
            // than 4: "12345" gives "···· 2345". Shorter values become asterisks of equal length,
            // and Email is shown unmasked.
            return Category switch
            {
                SecureNoteCategory.MotDePasse =>
                    new string('●', Math.Min(Content.Length, 16)),
                SecureNoteCategory.CleApi =>
                    Content.Length > 8 ? $"{Content[..4]}…{Content[^4..]}" : new string('*', Content.Length),
                SecureNoteCategory.IBAN =>
                    Content.Length > 8 ? $"{Content[..4]} ···· {Content[^4..]}" : new string('*', Content.Length),
                SecureNoteCategory.CarteBancaire =>
                    Content.Length > 4 ? $"···· {Content[^4..]}" : new string('*', Content.Length),
                SecureNoteCategory.TokenCrypto =>
                    new string('●', Math.Min(Content.Length, 16)),
                SecureNoteCategory.LicenceLogiciel =>
                    Content.Length > 8 ? $"{Content[..4]}…{Content[^4..]}" : new string('*', Content.Length),
                SecureNoteCategory.CodeWiFi =>
                    new string('●', Math.Min(Content.Length, 16)),
                SecureNoteCategory.NoteConfidentielle =>
                    new string('●', Math.Min(Content.Length, 16)),
                SecureNoteCategory.Email =>
                    Content,   // Les emails restent visibles
                _ =>
                    new string('●', 8)
            };
        }
    }

    /// <summary>Emoji / glyphe par catégorie pour l'affichage dans l'UI.</summary>
    public string CategoryIcon => Category switch
    {
        SecureNoteCategory.MotDePasse       => "🔑",
        SecureNoteCategory.CleApi           => "⚡",
        SecureNoteCategory.IBAN             => "🏦",
        SecureNoteCategory.CarteBancaire    => "💳",
        SecureNoteCategory.TokenCrypto      => "⚡",
        SecureNoteCategory.LicenceLogiciel  => "🔐",
        SecureNoteCategory.CodeWiFi         => "📶",
        SecureNoteCategory.NoteConfidentielle => "📄",
        SecureNoteCategory.Email            => "📧",
        _                                    => "📄"
    };

    /// <summary>Libellé lisible de la catégorie.</summary>
    public string CategoryLabel => Category switch
    {
        SecureNoteCategory.MotDePasse       => "Mot de passe",
        SecureNoteCategory.CleApi           => "Clé API",
        SecureNoteCategory.IBAN             => "IBAN",
        SecureNoteCategory.CarteBancaire    => "Carte bancaire",
        SecureNoteCategory.TokenCrypto      => "Token crypto",
        SecureNoteCategory.LicenceLogiciel  => "Licence logiciel",
        SecureNoteCategory.CodeWiFi         => "Code Wi-Fi",
        SecureNoteCategory.NoteConfidentielle => "Note confidentielle",
        SecureNoteCategory.Email            => "EMAIL",
        _                                    => "Note"
    };

    /// <summary>Convertit la chaîne DB vers l'enum.</summary>
    public static SecureNoteCategory ParseCategory(string? category) => category switch
    {
        "MOT_DE_PASSE"       => SecureNoteCategory.MotDePasse,
        "CLE_API"            => SecureNoteCategory.CleApi,
        "IBAN"               => SecureNoteCategory.IBAN,
        "CARTE_BANCAIRE"     => SecureNoteCategory.CarteBancaire,
        "TOKEN_CRYPTO"       => SecureNoteCategory.TokenCrypto,
        "LICENCE_LOGICIEL"   => SecureNoteCategory.LicenceLogiciel,
        "CODE_WIFI"          => SecureNoteCategory.CodeWiFi,
        "NOTE_CONFIDENTIELLE"=> SecureNoteCategory.NoteConfidentielle,
        "EMAIL"              => SecureNoteCategory.Email,
        _                    => SecureNoteCategory.MotDePasse
    };

    /// <summary>Convertit l'enum vers la chaîne DB.</summary>
    public static string CategoryToString(SecureNoteCategory category) => category switch
    {
        SecureNoteCategory.MotDePasse       => "MOT_DE_PASSE",
        SecureNoteCategory.CleApi           => "CLE_API",
        SecureNoteCategory.IBAN             => "IBAN",
        SecureNoteCategory.CarteBancaire    => "CARTE_BANCAIRE",
        SecureNoteCategory.TokenCrypto      => "TOKEN_CRYPTO",
        SecureNoteCategory.LicenceLogiciel  => "LICENCE_LOGICIEL",
        SecureNoteCategory.CodeWiFi         => "CODE_WIFI",
        SecureNoteCategory.NoteConfidentielle => "NOTE_CONFIDENTIELLE",
        SecureNoteCategory.Email            => "EMAIL",
        _                                    => "MOT_DE_PASSE"
    };
}

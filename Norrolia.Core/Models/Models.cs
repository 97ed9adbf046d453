using System;

namespace Norrolia.Core.Models
{
    /// <summary>
    /// Type of content stored in clipboard.
    /// </summary>
    public enum ClipContentType
    {
        /// <summary>
        /// Keep these numbers fixed. They match Text and Image in ClipboardContentType.
        /// </summary>
        Text = 0,
        Image = 1,
    }

    /// <summary>
    /// Represents a saved secure note category in the vault.
    /// </summary>
    public enum SecureNoteCategory
    {
        /// <summary>
        /// The values are implicit, so MotDePasse is 0 and Email is 8. Inserting a member shifts
        /// every later number.
        /// </summary>
        MotDePasse,      // Mot de passe
        CleApi,          // Clé API
        IBAN,            // IBAN
        CarteBancaire,   // Carte bancaire
        TokenCrypto,     // Token crypto
        LicenceLogiciel, // Licence logiciel
        CodeWiFi,        // Code WiFi
        NoteConfidentielle, // Note confidentielle
        Email            // Email
    }

    /// <summary>
    /// Type of content captured from clipboard.
    /// </summary>
    public enum ClipboardContentType
    {
        Text = 0,
        Image = 1,
        File = 2,
        Html = 3,
        /// <summary>
        /// The jump to 99 leaves 4 to 98 free for new kinds.
        /// </summary>
        Unknown = 99
    }
}

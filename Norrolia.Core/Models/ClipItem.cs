namespace Norrolia.Core.Models;

public class ClipItem
{
    public int Id { get; set; }

    private string content = string.Empty;

    /// <summary>
    /// Texte du clip.
    /// </summary>
    public string Content
    {
        get => content;
        set
        {
            // Detection runs on every assignment, including object initializers. It only ever sets
            // IsSensitive, never clears it, so replacing a card number with plain text leaves the
            // clip flagged.
            content = value;
            DetectSensitiveText();
        }
    }

    public DateTime Timestamp { get; set; }
    public bool IsPinned { get; set; }
    public bool IsSensitive { get; set; }
    public string SensitiveType { get; set; } = string.Empty;

    /// <summary>Type de contenu : Text ou Image.</summary>
    public ClipContentType ContentType { get; set; } = ClipContentType.Text;

    /// <summary>Octets bruts d'une image. Null pour les textes.</summary>
    public byte[]? ImageData { get; set; }

    /// <summary>Miniature pour l'aperçu en bulle.</summary>
    public byte[]? Thumbnail { get; set; }

    public int ImageWidth { get; set; }
    public int ImageHeight { get; set; }

    /// <summary>Empreinte de l'image.</summary>
    public string ImageHash { get; set; } = string.Empty;

    /// <summary>Indique si le clip est une image.</summary>
    public bool IsImage => ContentType == ClipContentType.Image;

    /// <summary>Texte court affiché dans la liste sous la miniature.</summary>
    public string ImageLabel => ImageWidth > 0 && ImageHeight > 0
        ? $"Image {ImageWidth} × {ImageHeight}"
        : "Image";

    /// <summary>Icône ✓ quand l'item est épinglé.</summary>
    public string PinIcon => IsPinned ? "✓" : string.Empty;

    /// <summary>
    /// Format version raccourcie du timestamp pour affichage en header de bulle.
    /// Ex : "12:34" si dans l'année courante, "25/12/2024" sinon.
    /// </summary>
    public string TimestampShort
    {
        get
        {
            var dt = Timestamp;
            // Si l'année correspond à l'année courante → "HH:mm"
            if (dt.Year == DateTime.Now.Year)
                return dt.ToString("HH:mm");
            // Sinon → "jj/mm/yyyy"
            return dt.ToString("dd/MM/yyyy");
        }
    }

    public bool CanSecure
    {
        get
        {
            // Pas de secure sur les images (pas de texte à masquer)
            if (IsSensitive || IsImage)
                return false;
            return true;
        }
    }

    /// <summary>Icône affichée en tête de bulle pour les items sensibles.</summary>
    public string SensitiveIcon => IsSensitive ? "🔒" : string.Empty;

    /// <summary>
    /// Contenu à afficher en liste : pour les items sensibles, on masque les caractères sensibles
    /// selon le type. Pour les images, le label de l'image.
    /// </summary>
    public string MaskedContent
    {
        get
        {
            if (ContentType == ClipContentType.Image)
                return ImageLabel;

            if (string.IsNullOrEmpty(Content))
                return string.Empty;

            string text;

            // Si c'est déjà sécurisé (chiffré), garder tel quel
            if (Content.StartsWith("ENC:"))
            {
                text = Content;
            }
            // Si c'est un clip sensible, masquer partiels selon le type
            else if (IsSensitive)
            {
                // An unknown or empty type falls to MaskGeneric. SensitiveType is compared
                // upper-cased, so "cb" and "CB" both match.
                text = SensitiveType?.ToUpper() switch
                {
                    "CB" => MaskCard(Content),      // •••• 1234
                    "IBAN" => MaskIban(Content),
                    "API_KEY" => MaskApiKey(Content),
                    "PAT" => MaskPat(Content),
                    "JWT" => MaskJwt(Content),
                    "MERCURIALE" => MaskCard(Content),
                    "2FA" => "••••••••",            // Ne montre absolument rien
                    _ => MaskGeneric(Content),
                };
            }
            else
            {
                text = Content;
            }

            // Aplatir les retours à la ligne pour la liste compacte (1 ligne par clip).
            // Limiter aussi à 200 caractères pour éviter les bulles XXL.
            var flattened = text.Replace('\r', ' ').Replace('\n', ' ');
            // For example, 250 characters come out as the first 200 plus "…". Slicing can split a
            // surrogate pair at the cut.
            return flattened.Length > 200 ? flattened[..200] + "…" : flattened;
        }
    }

    /// <summary>Détecte automatiquement les numéros de carte et les IBAN, même via un initialiseur d'objet.</summary>
    private void DetectSensitiveText()
    {
        // ContentType must be set before Content in an initializer. Otherwise this check still
        // sees Text and an image clip's content can be flagged.
        if (ContentType == ClipContentType.Image)
            return; // Skip image content
        if (string.IsNullOrEmpty(content) || content.StartsWith("ENC:"))
            return;
        // A clip already flagged 2FA keeps that type, so a six-digit code is never reclassified.
        // Its digits are too short for the 13–19 card rule anyway.
        if (IsSensitive && SensitiveType?.ToUpper() == "2FA")
            return; // Déjà marqué 2FA
            
        // Spaces, dots and dashes are stripped first, so "FR76 3000 6000" and
        // "4111-1111-1111-1111" match as one run.
        var clean = System.Text.RegularExpressions.Regex.Replace(content, @"[\s\.-]", string.Empty).ToUpper();
        // IBAN
        if (System.Text.RegularExpressions.Regex.IsMatch(clean, @"^[A-Z]{2}[0-9]{2}[A-Z0-9]{11,30}$"))
        {
            IsSensitive = true;
            SensitiveType = "IBAN";
            return;
        }
        // CB
        if (System.Text.RegularExpressions.Regex.IsMatch(clean, @"^[0-9]{13,19}$"))
        {
            IsSensitive = true;
            SensitiveType = "CB";
            return;
        }
    }

    private static string MaskCard(string text)
    {
        // Dots are not stripped here, unlike in detection, so "4111.1111" keeps its dot in the
        // last four.
        var clean = System.Text.RegularExpressions.Regex.Replace(text, @"[\s\-]", "");
        if (clean.Length < 4) return "••••";
        return $"•••• {clean[^4..]}";
    }

    private static string MaskIban(string text)
    {
        var clean = text.Replace(" ", "").Replace("-", "");
        if (clean.Length < 8) return "••••";
        // For example, "FR7630006000011234567890189" becomes "FR76 •••••• 0189".
        return $"{clean[..4]} •••••• {clean[^4..]}";
    }

    private static string MaskApiKey(string text)
    {
        var clean = text.Trim();
        if (clean.Length <= 8) return "••••••••";
        return $"{clean[..4]}••••••••{clean[^4..]}";
    }

    private static string MaskPat(string text)
    {
        // This only matches a lowercase-letters prefix and underscore followed by alphanumerics.
        // Anything else, including a trailing newline, is fully hidden.
        var m = System.Text.RegularExpressions.Regex.Match(text, @"^([a-z]+_)[a-zA-Z0-9]+$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (!m.Success) return "••••";
        return $"{m.Groups[1].Value}••••";
    }

    private static string MaskJwt(string text)
    {
        var clean = text.Trim();
        // The text is split on '-', not '.'. Only a final segment of at most 8 characters stays
        // visible, and every earlier segment is replaced dot for dot.
        var parts = clean.Split('-');
        if (parts.Length < 2) return MaskGeneric(clean);
        if (parts[^1].Length > 8) return MaskGeneric(clean);
        for (var i = 0; i < parts.Length - 1; i++)
            parts[i] = new string('•', parts[i].Length);
        return string.Join("-", parts);
    }

    private static string MaskGeneric(string text)
    {
        // Texts of 8 or fewer characters are fully hidden. From 9 up, 3 characters are shown at
        // each end.
        if (text.Length <= 8) return "••••";
        return $"{text[..3]}••••{text[^3..]}";
    }
}

/*
 * Scans at most the first 5000 characters of a text for sensitive values and returns every hit as
 * a SensitiveMatch inside a SensitiveDataResult. The values it looks for are payment cards, IBANs,
 * API keys, passwords, PEM headers, bearer tokens and licence keys. Analyze runs the detectors in
 * a fixed order, and all of them add to one shared list. Every detector after the card one calls
 * IsOverlapping, so it skips any span an earlier detector already claimed. The run order therefore
 * decides which type and confidence a span ends up with. Card and IBAN hits must also pass a
 * checksum, and loose key-shaped strings must pass a character-mix and entropy test.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Norrolia.Core.Services;

/// <summary>
/// Holds no instance state; every pattern is a static compiled Regex shared by all instances.
/// </summary>
public class SensitiveDataDetector
{
    // Regex statiques compilées pour la performance
    private static readonly Regex IbanRegex = new(@"\b([A-Z]{2}[0-9]{2}(?:[ \-]?[A-Z0-9]{4}){2,7}[ \-]?[A-Z0-9]{1,4})\b", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Card digits must appear as one unbroken run with no spaces or hyphens. A hit is kept only if
    /// IsValidCreditCard and PassesLuhnCheck both accept it.
    /// </summary>
    private static readonly Regex CreditCardRegex = new(@"\b(?:4[0-9]{12}(?:[0-9]{3})?|[25][1-7][0-9]{14}|6(?:011|5[0-9]{2})[0-9]{12}|3[47][0-9]{13}|3(?:0[0-5]|[68][0-9])[0-9]{11})\b", RegexOptions.Compiled);

    // API Keys et Tokens courants
    private static readonly Regex OpenAiApiKeyRegex = new(@"\bsk-[a-zA-Z0-9]{32,64}\b", RegexOptions.Compiled);
    /// <summary>
    /// Matches any run of 32 to 64 letters, digits, underscores or hyphens, which includes many
    /// ordinary identifiers. AnalyzeHighEntropyApiKeys filters these hits and runs last, so it only
    /// fills spans that nothing else has claimed.
    /// </summary>
    private static readonly Regex GeneralApiKeyRegex = new(@"\b[a-zA-Z0-9_\-]{32,64}\b", RegexOptions.Compiled);

    // Password : contexte explicite + heuristique structurelle
    private static readonly Regex PasswordContextRegex = new(@"(?i)(?:password|passwd|pwd|mot\s*de\s*passe|mdp)\s*[:=]\s*[""']?([^\s""']{6,})[""']?", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Needs 12 to 64 non-space characters with at least one uppercase letter, one lowercase
    /// letter, one digit and one character that is neither a word character nor a space. For
    /// example, Pa$sw0rdTest1 qualifies.
    /// </summary>
    private static readonly Regex HighEntropyPasswordRegex = new(@"\b(?=\S*[A-Z])(?=\S*[a-z])(?=\S*[0-9])(?=\S*[^\w\s])[\S]{12,64}\b", RegexOptions.Compiled);

    // Tokens cryptographiques et certificats
    private static readonly Regex CryptoTokenRegex = new(@"-----BEGIN (?:RSA |OPENSSH |EC |DSA |)(?:PRIVATE KEY|CERTIFICATE)-----", RegexOptions.Compiled);
    /// <summary>
    /// Only group 1 is recorded, which is the three dot-separated segments after bearer or token.
    /// The keyword itself stays outside the match span.
    /// </summary>
    private static readonly Regex JwtTokenRegex = new(@"(?i)(?:bearer|token)\s+([a-zA-Z0-9-_]+\.[a-zA-Z0-9-_]+\.[a-zA-Z0-9-_]+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    // Licences Logiciels
    private static readonly Regex ProductLicenseRegex = new(@"\b(?:[A-Z0-9]{4,8}-)+[A-Z0-9]{4,8}\b", RegexOptions.Compiled); // Cherche des formats type X-XXXXX-XXXXX ou XXXXX-XXXXX
    /// <summary>
    /// Captures the value after a licence-type keyword and a colon or equals sign. AnalyzeLicences
    /// keeps it only when the value holds a digit or a hyphen.
    /// </summary>
    private static readonly Regex LicenseContextRegex = new(@"(?i)(?:licence|license|serial|cd\s*key|product\s*key|activation\s*code)\s*[:=]\s*[""']?([^\s""']{4,})[""']?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Null, empty or whitespace-only input gives a result with no matches. Because the scanned
    /// string is a prefix of content, every recorded index also points into the original content.
    /// </summary>
    public SensitiveDataResult Analyze(string content)
    {
        var matches = new List<SensitiveMatch>();
        if (string.IsNullOrWhiteSpace(content))
        {
            return new SensitiveDataResult(matches);
        }

        // Truncate content to avoid ReDOS or massive scanning on massive text
        var scanString = content.Length > 5000 ? content[..5000] : content;

        // The order matters because the first detector to claim a span wins. The checksum-verified
        // cards and IBANs come first, and the loose 32 to 64 character key pattern comes last at
        // Medium confidence.
        AnalyzeCreditCards(scanString, matches);
        AnalyzeIbans(scanString, matches);
        AnalyzeApiKeys(scanString, matches);
        AnalyzeGenericSecrets(scanString, matches);
        AnalyzePasswords(scanString, matches);
        AnalyzeCryptoTokens(scanString, matches);
        AnalyzeLicences(scanString, matches);
        AnalyzeHighEntropyApiKeys(scanString, matches);

        return new SensitiveDataResult(matches);
    }

    /// <summary>
    /// Separators are stripped and letters upper-cased before the checks, because the pattern
    /// ignores case and allows spaces or hyphens between groups. The recorded span and text are
    /// still the raw match, separators included.
    /// </summary>
    private void AnalyzeIbans(string content, List<SensitiveMatch> matches)
    {
        foreach (Match match in IbanRegex.Matches(content))
        {
            var iban = match.Groups[1].Value.Replace(" ", string.Empty).Replace("-", string.Empty).ToUpper();
            // Only strings of 15 to 34 characters that start with two letters and two digits go on
            // to the mod-97 test.
            if (iban.Length is >= 15 and <= 34 && char.IsLetter(iban[0]) && char.IsLetter(iban[1]) && char.IsDigit(iban[2]) && char.IsDigit(iban[3]))
            {
                if (IsValidIban(iban))
                {
                    if (!IsOverlapping(matches, match.Index, match.Length))
                    {
                        matches.Add(new SensitiveMatch(SensitiveDataType.IBAN, DetectionConfidence.High, match.Index, match.Length, match.Value));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies the IBAN mod-97 check. The first four characters move to the end, each letter
    /// becomes two digits (A=10 through Z=35), and the resulting number must leave remainder 1. For
    /// example, a string starting AB12 ends in 101112 after rearranging. The remainder is folded in
    /// one digit at a time, so the long digit string never has to fit in a numeric type.
    /// </summary>
    private bool IsValidIban(string iban)
    {
        try
        {
            var rearranged = iban[4..] + iban[..4];
            var digits = string.Empty;
            foreach (var c in rearranged)
            {
                if (char.IsDigit(c)) digits += c;
                else if (char.IsLetter(c)) digits += (c - 'A' + 10).ToString();
                else return false;
            }
            var remainder = 0;
            foreach (var d in digits)
            {
                remainder = (remainder * 10 + (d - '0')) % 97;
            }
            return remainder == 1;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Runs first in Analyze, so the list holds only card hits while it works and it adds them
    /// without an overlap check.
    /// </summary>
    private void AnalyzeCreditCards(string content, List<SensitiveMatch> matches)
    {
        foreach (Match match in CreditCardRegex.Matches(content))
        {
            var cc = new string(match.Value.Where(char.IsDigit).ToArray());
            if (IsValidCreditCard(cc) && PassesLuhnCheck(cc))
            {
                matches.Add(new SensitiveMatch(SensitiveDataType.CreditCard, DetectionConfidence.High, match.Index, match.Length, match.Value));
            }
        }
    }

    /// <summary>
    /// Starting from the rightmost digit, every second digit is doubled and 9 is subtracted when
    /// the result exceeds 9. The total must be a multiple of 10. For example, 79927398713 sums to
    /// 70 and passes.
    /// </summary>
    private bool PassesLuhnCheck(string s)
    {
        var sum = 0;
        var alternate = false;
        for (var i = s.Length - 1; i >= 0; i--)
        {
            var digit = s[i] - '0';
            if (alternate)
            {
                digit *= 2;
                if (digit > 9) digit -= 9;
            }
            sum += digit;
            alternate = !alternate;
        }
        return sum % 10 == 0;
    }

    /// <summary>
    /// The string's length is at least 13 by the time s[1] is read, so that index is in range. Any
    /// 16-digit number starting with 2 passes. Any other prefix, such as 6 or 30, gives false even
    /// when the regex matched.
    /// </summary>
    private bool IsValidCreditCard(string s)
    {
        // Longueur standard
        var len = s.Length;
        if (len < 13 || len > 19) return false;

        // Visa
        if (s.StartsWith("4") && (len == 13 || len == 16 || len == 19)) return true;
        // Mastercard
        if (s[0] == '5' && s[1] >= '1' && s[1] <= '5' && len == 16) return true;
        // New Mastercard (2221... 2720)
        if (s[0] == '2' && len == 16) return true;
        // Amex
        if ((s.StartsWith("34") || s.StartsWith("37")) && len == 15) return true;

        return false;
    }

    private void AnalyzeApiKeys(string content, List<SensitiveMatch> matches)
    {
        // OpenAI
        foreach (Match match in OpenAiApiKeyRegex.Matches(content))
        {
            if (!IsOverlapping(matches, match.Index, match.Length))
            {
                matches.Add(new SensitiveMatch(SensitiveDataType.ApiKey, DetectionConfidence.High, match.Index, match.Length, match.Value));
            }
        }
    }

    /// <summary>
    /// This detector records the whole match, keyword and separator included. The JWT and
    /// licence-context detectors record only the captured value.
    /// </summary>
    private void AnalyzePasswords(string content, List<SensitiveMatch> matches)
    {
        // Context explicite "password: xyz"
        foreach (Match match in PasswordContextRegex.Matches(content))
        {
            if (!IsOverlapping(matches, match.Index, match.Length))
            {
                matches.Add(new SensitiveMatch(SensitiveDataType.Password, DetectionConfidence.High, match.Index, match.Length, match.Value));
            }
        }
    }

    private void AnalyzeCryptoTokens(string content, List<SensitiveMatch> matches)
    {
        // Clés privées PEM
        foreach (Match match in CryptoTokenRegex.Matches(content))
        {
            if (!IsOverlapping(matches, match.Index, match.Length))
            {
                matches.Add(new SensitiveMatch(SensitiveDataType.TokenCrypto, DetectionConfidence.High, match.Index, match.Length, match.Value));
            }
        }

        // JWT
        foreach (Match match in JwtTokenRegex.Matches(content))
        {
            var tokenGroup = match.Groups[1];
            if (!IsOverlapping(matches, tokenGroup.Index, tokenGroup.Length))
            {
                matches.Add(new SensitiveMatch(SensitiveDataType.TokenCrypto, DetectionConfidence.High, tokenGroup.Index, tokenGroup.Length, tokenGroup.Value));
            }
        }
    }

    /// <summary>
    /// The hyphenated uppercase pattern runs first at High confidence. So a key written after
    /// license: is usually already claimed, and the Medium context hit is then skipped as
    /// overlapping.
    /// </summary>
    private void AnalyzeLicences(string content, List<SensitiveMatch> matches)
    {
        // Formats de clé produit
        foreach (Match match in ProductLicenseRegex.Matches(content))
        {
            if (!IsOverlapping(matches, match.Index, match.Length))
            {
                matches.Add(new SensitiveMatch(SensitiveDataType.LicenceLogiciel, DetectionConfidence.High, match.Index, match.Length, match.Value));
            }
        }

        // Context explicite "license: xyz"
        foreach (Match match in LicenseContextRegex.Matches(content))
        {
            var val = match.Groups[1];
            // A value with neither digits nor hyphens, such as a plain word, is treated as
            // ordinary text.
            if (val.Value.Any(char.IsDigit) || val.Value.Contains('-'))
            {
                if (!IsOverlapping(matches, val.Index, val.Length))
                {
                    matches.Add(new SensitiveMatch(SensitiveDataType.LicenceLogiciel, DetectionConfidence.Medium, val.Index, val.Length, val.Value));
                }
            }
        }
    }

    /// <summary>
    /// Returns the Shannon entropy in bits per character, worked out from how often each character
    /// occurs. For example, aabb gives 1.0, and 32 distinct characters used once each give 5.0.
    /// </summary>
    private double CalculateEntropy(string s)
    {
        var chars = new Dictionary<char, int>();
        foreach (var c in s)
        {
            if (chars.ContainsKey(c)) chars[c]++;
            else chars[c] = 1;
        }

        var entropy = 0.0;
        var len = (double)s.Length;
        foreach (var count in chars.Values)
        {
            var p = count / len;
            if (p > 0)
                entropy -= p * Math.Log2(p);
        }
        return entropy;
    }

    /// <summary>
    /// These hits are labelled ApiKey, not Password, at High confidence. Because this runs before
    /// AnalyzePasswords, a strong value after password: is usually claimed here, and the context
    /// match is then skipped as overlapping.
    /// </summary>
    private void AnalyzeGenericSecrets(string content, List<SensitiveMatch> matches)
    {
        // Recherche de secrets high-entropy
        foreach (Match match in HighEntropyPasswordRegex.Matches(content))
        {
            if (!IsOverlapping(matches, match.Index, match.Length))
            {
                matches.Add(new SensitiveMatch(SensitiveDataType.ApiKey, DetectionConfidence.High, match.Index, match.Length, match.Value));
            }
        }
    }

    /// <summary>
    /// The 3.5-bit threshold needs roughly 12 distinct characters spread evenly: eleven equally
    /// frequent characters give only 3.46 bits.
    /// </summary>
    private void AnalyzeHighEntropyApiKeys(string content, List<SensitiveMatch> matches)
    {
        // Clés génériques : majuscules, minuscules et chiffres avec une entropie suffisante
        foreach (Match match in GeneralApiKeyRegex.Matches(content))
        {
            var value = match.Value;
            var hasUpper = value.Any(char.IsUpper);
            var hasLower = value.Any(char.IsLower);
            var hasDigit = value.Any(char.IsDigit);
            if (hasUpper && hasLower && hasDigit && CalculateEntropy(value) >= 3.5 && !IsOverlapping(matches, match.Index, match.Length))
            {
                matches.Add(new SensitiveMatch(SensitiveDataType.ApiKey, DetectionConfidence.Medium, match.Index, match.Length, match.Value));
            }
        }
    }

    /// <summary>
    /// Spans are half-open, covering start up to but not including start+length. For an existing
    /// hit at 10 with length 10, a new span starting at 20 does not overlap, while one starting at
    /// 19 does.
    /// </summary>
    private bool IsOverlapping(List<SensitiveMatch> matches, int start, int length)
    {
        var end = start + length;
        foreach (var m in matches)
        {
            var mEnd = m.StartIndex + m.Length;
            if (start < mEnd && end > m.StartIndex)
            {
                return true;
            }
        }
        return false;
    }
}

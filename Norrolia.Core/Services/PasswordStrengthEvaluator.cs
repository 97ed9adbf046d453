using System;

namespace Norrolia.Core.Services;

/// <summary>
/// Évaluation locale, pure fonction, de la robustesse d'un mot de passe :
/// entropie estimée selon la taille de l'alphabet observé, avec des patterns
/// rédhibitoires (caractère unique répété, suite ascendante/descendante)
/// qui font retomber le mot de passe au niveau faible.
/// </summary>
/// <remarks>
/// Seuils :
/// <list type="bullet">
/// <item><c>Fort</c>     : longueur >= 14 ET entropie >= 70 bits.</item>
/// <item><c>Correct</c>  : longueur >= 12 ET entropie >= 50 bits.</item>
/// <item><c>Faible</c>   : sinon (mots de passe répétitifs ou patterns triviaux
/// retombent ici même avec une longueur correcte).</item>
/// </list>
/// </remarks>
public static class PasswordStrengthEvaluator
{
    public static PasswordStrength Evaluate(string password)
    {
        // Null and empty both rate as weak, so callers need no separate null check.
        if (string.IsNullOrEmpty(password))
        {
            return PasswordStrength.Faible;
        }

        // Patterns rédhibitoires : font retomber un mot de passe au niveau "faible"
        // même s'il est long ou composé d'un large alphabet.
        if (HasRepeatedCharacter(password) || HasAscendingOrDescendingRun(password))
        {
            return PasswordStrength.Faible;
        }

        // Patterns are checked before entropy, so "aaaaaaaaaaaaaaaa" stays weak although 16 chars
        // give 16 bits at the pool floor of 2.
        var entropy = EstimateEntropyBits(password);
        var length = password.Length;

        // Fort is tested first; a password meeting both tiers is reported as Fort. Example: 14
        // lowercase letters give 14 * log2(26) ≈ 65.8 bits, so only Correct.
        if (length >= 14 && entropy >= 70d)
        {
            return PasswordStrength.Fort;
        }

        if (length >= 12 && entropy >= 50d)
        {
            return PasswordStrength.Correct;
        }

        return PasswordStrength.Faible;
    }

    /// <summary>
    /// Entropy is length times log2 of the pool size, from which character classes appear, not from
    /// the actual characters used.
    /// </summary>
    private static double EstimateEntropyBits(string password)
    {
        var hasLower = false;
        var hasUpper = false;
        var hasDigit = false;
        var hasSpecial = false;
        var hasSpace = false;

        foreach (var ch in password)
        {
            if (ch is >= 'a' and <= 'z')
            {
                hasLower = true;
            }
            else if (ch is >= 'A' and <= 'Z')
            {
                hasUpper = true;
            }
            else if (ch is >= '0' and <= '9')
            {
                hasDigit = true;
            }
            else if (ch == ' ')
            {
                hasSpace = true;
            }
            else
            {
                // Anything outside ASCII letters, digits and space, including accented letters,
                // counts as special and adds 32 to the pool.
                hasSpecial = true;
            }
        }

        var pool = 0;
        if (hasLower) pool += 26;
        if (hasUpper) pool += 26;
        if (hasDigit) pool += 10;
        if (hasSpecial) pool += 32;
        if (hasSpace) pool += 1;

        // A pool below 2 would give log2(1) = 0 or log2(0) = -infinity; it can only be 1 here,
        // when the password is all spaces.
        if (pool < 2)
        {
            pool = 2;
        }

        return password.Length * Math.Log2(pool);
    }

    /// <summary>
    /// Only a password made entirely of one character counts; "aab" returns false. A
    /// single-character password returns true.
    /// </summary>
    private static bool HasRepeatedCharacter(string password)
    {
        for (var i = 1; i < password.Length; i++)
        {
            if (password[i] != password[0])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Détecte une séquence arithmétique de pas constant (+1 / -1) d'au moins
    /// 4 caractères.
    /// </summary>
    private static bool HasAscendingOrDescendingRun(string password)
    {
        return HasConsecutiveRun(password, 4);
    }

    /// <summary>
    /// Renvoie True si une séquence consécutive de pas constant (+1 ou -1) de
    /// longueur >= <paramref name="runThreshold"/> existe dans <paramref name="password"/>.
    /// </summary>
    private static bool HasConsecutiveRun(string password, int runThreshold)
    {
        var asc = 1;
        var desc = 1;

        for (var i = 1; i < password.Length; i++)
        {
            // Compares UTF-16 code units, so "abcd", "4321" and ":;<=" all count as runs.
            var diff = password[i] - password[i - 1];
            // Each counter resets whenever the step breaks, so only contiguous runs reach the
            // threshold.
            asc = diff == 1 ? asc + 1 : 1;
            desc = diff == -1 ? desc + 1 : 1;

            if (asc >= runThreshold || desc >= runThreshold)
            {
                return true;
            }
        }

        return false;
    }
}

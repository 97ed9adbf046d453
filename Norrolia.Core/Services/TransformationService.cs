/*
 * Named text transformations are registered as TransformDefinition entries at construction and run
 * by id through Apply. They cover case, whitespace, Base64, URL escaping and JSON layout. Apply
 * first checks the static HasProAccess callback, then rejects empty text and unknown ids. It
 * returns a TransformResult rather than throwing, and turns any exception a transform raises into
 * a failed result.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Norrolia.Core.Services;

public class TransformDefinition
{
    private readonly string _id;
    private readonly string _displayName;
    private readonly string _category;
    private readonly Func<string, TransformResult> _transform;

    public TransformDefinition(string id, string displayName, string category, Func<string, TransformResult> transform)
    {
        _id = id;
        _displayName = displayName;
        _category = category;
        _transform = transform;
    }

    public string Id => _id;
    public string DisplayName => _displayName;
    public string Category => _category;
    public Func<string, TransformResult> Transform => _transform;
}

/// <summary>
/// The constructor is private, so Ok and Fail are the only ways to build a result. Ok sets Text and
/// Fail sets Error.
/// </summary>
public class TransformResult
{
    private readonly bool _success;
    private readonly string? _text;
    private readonly string? _error;

    private TransformResult(bool success, string? text, string? error)
    {
        _success = success;
        _text = text;
        _error = error;
    }

    public bool Success => _success;
    public string? Text => _text;
    public string? Error => _error;

    public static TransformResult Ok(string text) => new(true, text, null);
    public static TransformResult Fail(string error) => new(false, null, error);
}

public partial class TransformationService
{
    /// <summary>
    /// Lookup by id is a linear Find in registration order, so a duplicate id would be shadowed by
    /// the entry registered first.
    /// </summary>
    private readonly List<TransformDefinition> _transforms = new();

    public TransformationService()
    {
        RegisterBuiltin("majuscule", "Majuscules", "Casse", static t => TransformResult.Ok(t.ToUpperInvariant()));
        RegisterBuiltin("minuscule", "Minuscules", "Casse", static t => TransformResult.Ok(t.ToLowerInvariant()));
        RegisterBuiltin("trim", "Supprimer espaces", "Nettoyage", static t => TransformResult.Ok(t.Trim()));
        // Collapses every run of whitespace, line breaks included, into one space without trimming
        // the ends. For example, a tab followed by two newlines becomes a single space.
        RegisterBuiltin("normalize", "Normaliser espaces", "Nettoyage", static t => TransformResult.Ok(Regex.Replace(t, @"\s+", " ")));
        RegisterBuiltin("base64_encode", "Base64 encoder", "Encodage", static t => TransformResult.Ok(Convert.ToBase64String(Encoding.UTF8.GetBytes(t))));
        // Invalid Base64 is reported here with its own message, before Apply's generic catch can
        // see it.
        RegisterBuiltin("base64_decode", "Base64 decoder", "Encodage", static t =>
        {
            try
            {
                return TransformResult.Ok(Encoding.UTF8.GetString(Convert.FromBase64String(t)));
            }
            catch
            {
                return TransformResult.Fail("Base64 invalide.");
            }
        });
        RegisterBuiltin("url_encode", "URL encoder", "Encodage", static t => TransformResult.Ok(Uri.EscapeDataString(t)));
        RegisterBuiltin("url_decode", "URL decoder", "Encodage", static t => TransformResult.Ok(Uri.UnescapeDataString(t)));
        RegisterBuiltin("json_format", "JSON indenté", "Format", FormatJson);
        RegisterBuiltin("json_minify", "JSON minifié", "Format", MinifyJson);
    }

    /// <summary>
    /// Static and shared by all instances. While it is unset or returns false, Apply fails every
    /// call with the Pro-only message.
    /// </summary>
    public static Func<bool>? HasProAccess { get; set; }

    private void RegisterBuiltin(string id, string displayName, string category, Func<string, TransformResult> transform)
    {
        _transforms.Add(new TransformDefinition(id, displayName, category, transform));
    }

    /// <summary>
    /// The checks run in this order: access, then non-empty text, then a known id. So without
    /// access even an unknown id gets the Pro message. For example, Apply("trim", "  x ") returns
    /// Ok with x once HasProAccess returns true.
    /// </summary>
    public TransformResult Apply(string id, string text)
    {
        if (!(HasProAccess?.Invoke() ?? false))
        {
            return TransformResult.Fail("Cette fonctionnalité est réservée aux abonnés Pro.");
        }

        if (string.IsNullOrEmpty(text))
        {
            return TransformResult.Fail("Aucun texte à transformer.");
        }

        var def = _transforms.Find(t => t.Id == id);
        if (def == null)
        {
            return TransformResult.Fail($"Transformation inconnue : {id}");
        }

        try
        {
            return def.Transform(text);
        }
        catch (Exception ex)
        {
            return TransformResult.Fail($"Erreur de transformation : {ex.Message}");
        }
    }
}

using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Norrolia.Core.Services;

public partial class TransformationService
{
    /// <summary>
    /// The same JSON, indented. Text that is not JSON fails instead of being returned as is.
    /// </summary>
    private static TransformResult FormatJson(string text) => RewriteJson(text, indented: true);

    /// <summary>
    /// The same JSON without any whitespace outside its strings.
    /// </summary>
    private static TransformResult MinifyJson(string text) => RewriteJson(text, indented: false);

    /// <summary>
    /// Values, strings and property order are kept; accented letters stay as they are rather than
    /// being escaped.
    /// </summary>
    private static TransformResult RewriteJson(string text, bool indented)
    {
        try
        {
            using var document = JsonDocument.Parse(text);
            using var buffer = new MemoryStream();
            using (var writer = new Utf8JsonWriter(buffer, new JsonWriterOptions
            {
                Indented = indented,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            }))
            {
                document.WriteTo(writer);
            }

            return TransformResult.Ok(Encoding.UTF8.GetString(buffer.ToArray()));
        }
        catch (JsonException)
        {
            return TransformResult.Fail("JSON invalide.");
        }
    }
}

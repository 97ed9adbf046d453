/*
 * Writes text or image bytes to a new path from CreateFilePath, then passes that path to
 * OnFileSaved. Null or empty input writes nothing and raises no save.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;

public sealed partial class FileStorage
{
    public async Task SaveTextAsync(string text)
    {
        if (string.IsNullOrEmpty(text))
            return;

        string path = CreateFilePath("");
        // The text is written as UTF-8 with a byte order mark.
        await File.WriteAllTextAsync(path, text, new UTF8Encoding(true));
        OnFileSaved(path);
    }

    public async Task SaveImageAsync(byte[] data)
    {
        if (data == null || data.Length == 0)
            return;

        string extension = "";
        // Matches the JPEG start bytes FF D8 FF; the length check keeps one- or two-byte input
        // from indexing out of range.
        if (data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF)
            extension = "";

        string path = CreateFilePath(extension);
        await File.WriteAllBytesAsync(path, data);
        OnFileSaved(path);
    }
}

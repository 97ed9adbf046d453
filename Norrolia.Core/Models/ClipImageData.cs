/*
 * Init-only holder for a clipped image: PNG bytes, thumbnail, pixel size, hash.
 */
namespace Norrolia.Core.Models;

public sealed class ClipImageData
{
    public byte[] PngData { get; init; }
    public byte[] Thumbnail { get; init; }
    public int Width { get; init; }
    public int Height { get; init; }
    public string Hash { get; init; }
}

using Norrolia.Core.Models;
using Norrolia.Core.Services;
using Xunit;

namespace Norrolia.Core.Tests;

public class ClipCacheServiceTests
{
    [Fact]
    public void UpdateIsReadBackAndInvalidateClearsAndRaisesOnce()
    {
        var cache = new ClipCacheService();
        var clips = new List<ClipItem> { new() { Content = "a" } };
        var snippets = new List<SnippetItem>();
        int invalidated = 0;
        cache.Invalidated += (_, _) => invalidated++;

        Assert.Null(cache.Clips);
        cache.Update(clips, snippets);
        Assert.Same(clips, cache.Clips);
        Assert.Same(snippets, cache.Snippets);

        cache.Invalidate();
        cache.Invalidate();
        Assert.Null(cache.Clips);
        Assert.Null(cache.Snippets);
        Assert.Equal(1, invalidated);
    }
}

using Norrolia.Core.Services;
using Xunit;

namespace Norrolia.Core.Tests;

public class ClipStackServiceTests : IDisposable
{
    public void Dispose() => ClipStackService.HasProAccess = null;

    private static ClipStackService ActiveStack(ClipStackMode mode = ClipStackMode.FIFO)
    {
        ClipStackService.HasProAccess = () => true;
        return new ClipStackService { Mode = mode, IsActive = true };
    }

    [Fact]
    public void RefusedWithoutProAccess()
    {
        var stack = new ClipStackService { IsActive = true };
        stack.Push("a");

        Assert.False(stack.IsActive);
        Assert.Equal(0, stack.Count);
    }

    [Theory]
    [InlineData(ClipStackMode.LIFO, "c", "b", "a")]
    [InlineData(ClipStackMode.FIFO, "a", "b", "c")]
    public void PopsInModeOrderAndTurnsOffWhenEmptied(ClipStackMode mode, string first, string second, string third)
    {
        var stack = ActiveStack(mode).Push("a").Push("b").Push("c");

        Assert.Equal([first, second, third], new[] { stack.Pop(), stack.Pop(), stack.Pop() });
        Assert.False(stack.IsActive);
        Assert.Equal(string.Empty, stack.Pop());
    }

    [Fact]
    public void ConsecutiveDuplicatesAndBlanksAreIgnoredAndTheOldestGoesPastTwenty()
    {
        var stack = ActiveStack().Push("a").Push("a").Push("  ").Push("b").Push("a");
        Assert.Equal(["a", "b", "a"], stack.PeekAll());

        for (int i = 0; i < 20; i++)
            stack.Push("item " + i);

        Assert.Equal(20, stack.Count);
        Assert.Equal("item 0", stack.Peek());
    }

    [Fact]
    public void PopAllJoinsWithNewLinesAndClearEmpties()
    {
        var stack = ActiveStack().Push("a").Push("b");
        int cleared = 0;
        stack.StackCleared += () => cleared++;

        Assert.Equal("a" + Environment.NewLine + "b", stack.PopAll());
        Assert.Equal(0, stack.Count);
        Assert.False(stack.IsActive);

        stack.IsActive = true;
        stack.Push("c").Clear();
        Assert.Equal(0, stack.Count);
        Assert.False(stack.IsActive);
        Assert.Equal(2, cleared);
    }
}

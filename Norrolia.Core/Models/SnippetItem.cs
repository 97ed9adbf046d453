/*
 * Plain snippet record; its string properties start null, not empty.
 */
namespace Norrolia.Core.Models;

public class SnippetItem
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Shortcut { get; set; }
    public string Content { get; set; }
    public DateTime CreatedAt { get; set; }
}

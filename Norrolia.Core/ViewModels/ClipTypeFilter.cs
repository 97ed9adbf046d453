using Norrolia.Core.Models;

namespace Norrolia.Core.ViewModels
{
    /// <summary>
    /// Filter type for clipboard item categorization.
    /// </summary>
    public enum ClipTypeFilter
    {
        /// <summary>
        /// All is 0, so it is the enum's default value.
        /// </summary>
        All,
        Favorite,
        Text,
        Url,
        Email,
        Image,
        Secured
    }
}

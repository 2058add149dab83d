// Stand-in for Telerik UI for WPF: the text-search behaviours of Telerik.Windows.Controls that 015's EmptyString* behaviours derive from.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telerik.Windows.Controls
{
    public enum TextSearchMode
    {
        StartsWith,
        StartsWithCaseSensitive,
        Contains,
        ContainsCaseSensitive
    }

    /// <summary>
    /// Gives the items whose text matches the search text.
    /// </summary>
    public class FilteringBehavior
    {
        public virtual IEnumerable<object> FindMatchingItems(string searchText, IList items, IEnumerable<object> escapedItems, string textSearchPath, TextSearchMode textSearchMode)
        {
            var escaped = escapedItems?.ToList() ?? new List<object>();
            return items.Cast<object>()
                .Where(item => !escaped.Contains(item) && TextSearch.Matches(item, searchText, textSearchPath, textSearchMode))
                .ToList();
        }
    }

    /// <summary>
    /// Gives the index of the first item whose text matches the search text, or -1.
    /// </summary>
    public class HighlightBehavior
    {
        public virtual int FindHighlightedIndex(string searchText, IList filteredItems, IEnumerable<object> escapedItems, string textSearchPath, TextSearchMode textSearchMode)
        {
            var escaped = escapedItems?.ToList() ?? new List<object>();
            for (var i = 0; i < filteredItems.Count; i++)
            {
                var item = filteredItems[i];
                if (!escaped.Contains(item) && TextSearch.Matches(item, searchText, textSearchPath, textSearchMode))
                {
                    return i;
                }
            }
            return -1;
        }
    }

    internal static class TextSearch
    {
        /// <summary>
        /// The item's text is the value at textSearchPath (dot-separated properties), or the item itself when there is no path.
        /// </summary>
        internal static bool Matches(object item, string searchText, string textSearchPath, TextSearchMode mode)
        {
            var text = GetText(item, textSearchPath) ?? string.Empty;
            searchText = searchText ?? string.Empty;
            switch (mode)
            {
                case TextSearchMode.StartsWith:
                    return text.StartsWith(searchText, StringComparison.CurrentCultureIgnoreCase);
                case TextSearchMode.StartsWithCaseSensitive:
                    return text.StartsWith(searchText, StringComparison.CurrentCulture);
                case TextSearchMode.ContainsCaseSensitive:
                    return text.IndexOf(searchText, StringComparison.CurrentCulture) >= 0;
                default:
                    return text.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
            }
        }

        private static string GetText(object item, string path)
        {
            var value = item;
            if (!string.IsNullOrEmpty(path))
            {
                foreach (var name in path.Split('.'))
                {
                    if (value == null)
                    {
                        break;
                    }
                    value = value.GetType().GetProperty(name)?.GetValue(value);
                }
            }
            return value?.ToString();
        }
    }
}

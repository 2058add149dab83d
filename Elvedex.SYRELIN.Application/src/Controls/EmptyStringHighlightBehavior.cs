using System.Collections;
using System.Collections.Generic;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Класс, в котором переопределён метод поиска подстроки среди списка строк.
    /// Метод не ищет подстроку, если она пустая.
    /// </summary>
    public class EmptyStringHighlightBehavior : HighlightBehavior
    {
        /// <inheritdoc />
        public override int FindHighlightedIndex(string searchText, IList filteredItems, IEnumerable<object> escapedItems, string textSearchPath, TextSearchMode textSearchMode)
        {
            if (string.IsNullOrEmpty(searchText)) 
            { 
                // Returning -1 means no item is highlighted, so a null or empty search text
                // selects nothing.
                return -1;
            }

            // Any non-empty text, even whitespace, goes to the standard matching.
            return base.FindHighlightedIndex(searchText, filteredItems, escapedItems, textSearchPath, textSearchMode);
        }
    }
}

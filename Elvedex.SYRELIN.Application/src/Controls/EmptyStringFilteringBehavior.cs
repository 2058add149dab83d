/*
 * Filters a Telerik list control's items by typed text; on null or empty text it returns every
 * item that isn't escaped, and otherwise it uses the base matching.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Класс, в котором переопределён метод фильтрации списка по введённой строке.
    /// </summary>
    public class EmptyStringFilteringBehavior : FilteringBehavior
    {
        /// <inheritdoc />
        public override IEnumerable<object> FindMatchingItems(string searchText, IList items, IEnumerable<object> escapedItems, string textSearchPath, TextSearchMode textSearchMode)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                // Keeps list order. For example, items A, B, C with B escaped give A, C.
                return ((IEnumerable<object>)items).Where(item => !escapedItems.Contains(item));
            }
            return base.FindMatchingItems(searchText, items, escapedItems, textSearchPath, textSearchMode);
        }
    }
}

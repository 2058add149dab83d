using System.Collections.Generic;

namespace Elvedex.Common.Controls.FilteredDataGrid.Filter
{
    /// <summary>
    /// Passes the values that are among the chosen ones.
    /// </summary>
    public class ListValueFilter : IItemFilter
    {
        public ListValueFilter(IList<object> testValue)
        {
            TestValue = testValue;
        }

        public IList<object> TestValue { get; private set; }

        public bool Predicate(object value)
        {
            return TestValue.Contains(value);
        }
    }
}

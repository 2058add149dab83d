using System;

namespace Elvedex.Common.Controls.FilteredDataGrid.Filter
{
    /// <summary>
    /// Passes the values whose text contains TestValue, whatever the case; a null value does not
    /// pass.
    /// </summary>
    public class StringValueFilter : IItemFilter
    {
        public StringValueFilter(string testValue)
        {
            TestValue = testValue;
        }

        public string TestValue { get; private set; }

        public bool Predicate(object value)
        {
            return value != null && value.ToString().IndexOf(TestValue, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
    }
}

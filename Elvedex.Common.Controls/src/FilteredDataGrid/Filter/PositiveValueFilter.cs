namespace Elvedex.Common.Controls.FilteredDataGrid.Filter
{
    /// <summary>
    /// Passes the values equal to TestValue.
    /// </summary>
    public class PositiveValueFilter : IItemFilter
    {
        public PositiveValueFilter(object testValue)
        {
            TestValue = testValue;
        }

        public object TestValue { get; private set; }

        public bool Predicate(object value)
        {
            return Equals(TestValue, value);
        }
    }
}

namespace Elvedex.Common.Controls.DataGridColumnFilter.Support
{
    /// <summary>
    /// Filter operators that can be used to filte data in a column
    /// </summary>
    public enum FilterOperator
    {
        /// <summary>
        /// Undefined is the zero value, so an unset operator defaults to it.
        /// </summary>
        Undefined,
        LessThan,
        LessThanOrEqual,
        GreaterThan,
        GreaterThanOrEqual,
        Equals,
        Like,
        Between
    }
}

using System;

namespace Elvedex.Common.Controls.FilteredDataGrid.Filter
{
    /// <summary>
    /// This interface provide an abstract way to define filters that are via the ColumnFilter
    /// </summary>
    public interface IItemFilter
    {
        /// <summary>
        /// Takes any object, so implementations must check the value's type themselves.
        /// </summary>
        bool Predicate(Object value);
    }
}

using System;
using System.Collections.Generic;

namespace Elvedex.Common.Controls.DataGridColumnFilter.Support
{
    /// <summary>
    /// This is the type used by the DataGridColumnFilter
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// Numeric is the zero value, so an unset FilterType is Numeric.
        /// </summary>
        Numeric,
        NumericBetween,
        Text,
        List,
        Boolean,
        DateTime,
        DateTimeBetween
    }
}

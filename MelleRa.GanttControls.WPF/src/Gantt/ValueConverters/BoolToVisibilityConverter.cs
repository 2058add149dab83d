/*
 * Maps between bool and Visibility in both directions, and the Reverse flag set by subclasses
 * swaps which bool means Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// Converts a bool to visibility. True->Visible, false->Collapsed
    /// Passing "hidden" as the parameter uses Hidden instead of Collapsed.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public BoolToVisibilityConverter() : this(false)
        {
        }

        public BoolToVisibilityConverter(bool useHiddenInsteadOfCollapse)
        {
            this.useHiddenInsteadOfCollapse = useHiddenInsteadOfCollapse;
        }

        private bool useHiddenInsteadOfCollapse;
        protected bool Reverse { get; set; }

        #region IValueConverter Members

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden replaces Collapsed for the non-visible result when the constructor asked for
            // it or when the parameter's text is exactly "hidden"; the comparison is
            // case-sensitive.
            bool useHiddenForTrue = useHiddenInsteadOfCollapse || (parameter != null && parameter.ToString() == "hidden");
            bool val = (bool)value;
            if (Reverse == false)
            {
                return val == true ? Visibility.Visible : (useHiddenForTrue == true ? Visibility.Hidden : Visibility.Collapsed);
            }
            else
            {
                return val == true ? (useHiddenForTrue == true ? Visibility.Hidden : Visibility.Collapsed) : Visibility.Visible;
            }
        }

        /// <summary>
        /// Only Visible maps back to true, or to false when reversed. Hidden and Collapsed both
        /// give the opposite, and the parameter is ignored.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility vis = (Visibility)value;
            if (Reverse == false)
            {
                return vis == Visibility.Visible ? true : false;
            }
            else
            {
                return vis == Visibility.Visible ? false : true;
            }
        }

        #endregion
    }
}

/*
 * Computes the margin for a cell border in a FlexyTable from the display index and header of the
 * table's current column. The default is -3 on the left and -2 on the other sides. It returns null
 * unless the first binding value is a FlexyTable and the second is non-null.
 */
using Elvedex.SYRELIN.Common.Helpers;
using MelleRa.Windows.Controls.FlexyGantt;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Elvedex.SYRELIN.Application.View.Converters
{
    class CellBorderMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is FlexyTable && values[1] != null)
            {
                var leftOffset = new Thickness(-3, -2, -2, -2);
                var flexyTable = (FlexyTable) values[0];
                if (flexyTable.CurrentColumn != null)
                {
                    // Left is zeroed for display index 0 and Right for display index 14. For
                    // example, index 0 yields (0,-2,-2,-2), and with no current column the default
                    // (-3,-2,-2,-2) is returned unchanged.
                    var index = flexyTable.CurrentColumn.DisplayIndex;
                    if (index == 0)
                        leftOffset.Left = 0;
                    if (index == 14)
                        leftOffset.Right = 0;
                    // The header comparison applies only to non-zero indexes. It sets Left to -3,
                    // which equals the default.
                    if (index != 0 &&
                        flexyTable.CurrentColumn.Header.ToString() ==
                        ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanHeader,
                            Ru.SYRELIN.Localization.Properties.Resources.PlanHeaderNetwork)) 
                        leftOffset.Left = -3;
                }
                return leftOffset;
            }
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

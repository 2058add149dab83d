using System;
using System.Globalization;
using System.Windows.Data;
using Elvedex.SYRELIN.Common.Helpers;

namespace Elvedex.SYRELIN.Application.Converters
{
    /// <summary>
    /// Выбирает из двух текстов (значение — для проекта, параметр — для структуры проектов) тот,
    /// что подходит текущей конфигурации.
    /// </summary>
    public class ProjectToProjectStructureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ResourceHelper.ProjectToProjectStructure(value as string, parameter as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

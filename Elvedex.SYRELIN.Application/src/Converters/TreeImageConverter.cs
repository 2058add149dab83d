/*
 * Picks the pack URI of a tree node's icon: a project image for ProjectViewModel, a folder image
 * for ProjectGroupViewModel, and null for anything else. As a ChainConverter, it can run after an
 * inner converter, and converting back is not supported.
 */
using System;
using System.Globalization;

namespace Elvedex.SYRELIN.Application.Converters
{
    public class TreeImageConverter : ChainConverter
    {
        public TreeImageConverter()
            : base() { }

        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ViewModel.ProjectViewModel)
            {
                return "pack://application:,,,/Elvedex.SYRELIN.Resources;component/Resources/Проект3.png";
            }
            if (value is ViewModel.ProjectGroupViewModel)
            {
                return "pack://application:,,,/Elvedex.SYRELIN.Resources;component/Resources/folder.png";
            }

            return null;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

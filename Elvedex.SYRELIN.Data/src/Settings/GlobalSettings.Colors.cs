using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace Elvedex.SYRELIN.Data.Settings
{
    public partial class GlobalSettings
    {
        /// <summary>
        /// Палитра для выбора цветов в настройках: every named colour of <see cref="Colors"/>, in
        /// the order the class declares them. A new collection is built on each call.
        /// </summary>
        public static ObservableCollection<ColorItem> GetAvailableColors()
        {
            return new ObservableCollection<ColorItem>(typeof(Colors)
                .GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(property => new ColorItem((Color)property.GetValue(null), property.Name)));
        }
    }
}

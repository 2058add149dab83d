using System.Windows;
using System.Windows.Media;

namespace Elvedex.Common.Controls
{
    /// <summary>
    /// Search of the visual tree.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The nearest visual ancestor of type T, or null.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject element) where T : DependencyObject
        {
            var parent = element == null ? null : VisualTreeHelper.GetParent(element);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return (T)parent;
        }
    }
}

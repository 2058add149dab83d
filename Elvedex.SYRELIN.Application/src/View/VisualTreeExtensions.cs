using System.Windows;
using Elvedex.SYRELIN.WpfTools.Extensions;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Поиск элементов в визуальном дереве.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first descendant of the given type (DependencyObjectExtension.FindVisualChild); null
        /// for a null element or when there is none.
        /// </summary>
        public static T FindChildByType<T>(this DependencyObject parent) where T : DependencyObject
        {
            return DependencyObjectExtension.FindVisualChild<T>(parent);
        }
    }
}

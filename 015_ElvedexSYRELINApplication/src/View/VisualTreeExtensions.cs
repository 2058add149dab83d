using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Поиск элементов в визуальном дереве.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The nearest descendant of the given type, searched level by level; null for a null
        /// element or when there is none.
        /// </summary>
        public static T FindChildByType<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            var queue = new Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var element = queue.Dequeue();
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                {
                    var child = VisualTreeHelper.GetChild(element, i);
                    if (child is T found)
                    {
                        return found;
                    }
                    queue.Enqueue(child);
                }
            }

            return null;
        }
    }
}

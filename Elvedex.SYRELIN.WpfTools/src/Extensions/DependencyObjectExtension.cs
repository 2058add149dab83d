using System.Windows;
using System.Windows.Media;

namespace Elvedex.SYRELIN.WpfTools.Extensions
{
	/// <summary>
	/// Search of the visual tree around an element.
	/// </summary>
	public static class DependencyObjectExtension
	{
		/// <summary>
		/// The nearest visual ancestor of type T, or null.
		/// </summary>
		public static T FindVisualParent<T>(this DependencyObject element) where T : DependencyObject
		{
			var parent = GetParent(element);
			while (parent != null && !(parent is T))
			{
				parent = GetParent(parent);
			}
			return (T)parent;
		}

		/// <summary>
		/// The first visual descendant of type T, depth first, or null.
		/// </summary>
		public static T FindVisualChild<T>(this DependencyObject element) where T : DependencyObject
		{
			if (!(element is Visual))
			{
				return null;
			}

			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
			{
				var child = VisualTreeHelper.GetChild(element, i);
				var result = child as T ?? FindVisualChild<T>(child);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Elements outside the visual tree (text content) are left through their logical parent.
		/// </summary>
		private static DependencyObject GetParent(DependencyObject element)
		{
			return element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
		}
	}
}

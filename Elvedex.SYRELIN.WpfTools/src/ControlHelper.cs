using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace Elvedex.SYRELIN.WpfTools
{
	/// <summary>
	/// Defaults for windows and controls, and a validity check over a visual tree.
	/// </summary>
	public static class ControlHelper
	{
		/// <summary>
		/// The DataContext is assigned at Loaded priority so the bindings are in place first; a
		/// null value leaves the DataContext alone.
		/// </summary>
		public static void InitializeControlDefaults<T>(T control, object dataContextValue = null)
			where T : Control, IComponentConnector
		{
			var dispatcher = control.Dispatcher;
			control.SnapsToDevicePixels = true;

			if (dataContextValue != null)
			{
				dispatcher.BeginInvoke((Action)(() => control.DataContext = dataContextValue), DispatcherPriority.Loaded);
			}

			if (control is not Window window)
			{
				return;
			}
			window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			window.Background = SystemColors.ControlBrush;
		}

		/// <summary>
		/// Проверяет правильность данных во всех потомках данного объекта; отключённый элемент со
		/// всеми потомками считается правильным.
		/// </summary>
		public static bool IsValid(this DependencyObject parent)
		{
			if (parent is FrameworkElement element && element.IsEnabled == false)
			{
				return true;
			}

			if (Validation.GetHasError(parent))
			{
				return false;
			}

			// The content of an unselected tab is outside the visual tree.
			if (parent is TabItem item && item.Content is DependencyObject child && !child.IsValid())
			{
				return false;
			}

			for (var i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
			{
				if (!IsValid(VisualTreeHelper.GetChild(parent, i)))
				{
					return false;
				}
			}

			return true;
		}
	}
}

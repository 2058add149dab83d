/*
 * Helpers that walk a WPF element tree. One forces every data binding below an element to push to
 * its source or refresh its target. Another reports whether any enabled element below carries a
 * validation error, and a third sets common defaults on controls and windows. Both walks follow
 * the visual tree and also step into a TabItem's Content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Elvedex.Common.ErrorHandling;

namespace Elvedex.Common.WpfTools
{
    public static class ControlHelper
    {
        /// <summary>
        /// Принудительно обновляет значения элементов управления
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isUpdateSource">true - обновить источник данных и цели привзяки, false - обновить только цели</param>
        public static void UpdateBindingValues(DependencyObject obj, bool isUpdateSource)
        {
            // Only locally set, data-bound properties are returned; be is null for multi or
            // priority bindings, so those are skipped.
            foreach (DependencyProperty dp in obj.EnumerateDependencyProperties())
            {
                if (dp.Name == "DataContext") continue;
                var be = BindingOperations.GetBindingExpression(obj, (dp));
                if (be != null)
                {
                    if (isUpdateSource)
                        be.UpdateSource();

                    else
                        be.UpdateTarget();
                }
            }
            // Content of an unselected tab is not in the TabItem's visual tree, so it is reached
            // through Content directly.
            if (obj is TabItem item)
            {
                if (item.Content is DependencyObject child)
                    UpdateBindingValues(child, isUpdateSource);
            }
            var count = VisualTreeHelper.GetChildrenCount(obj);
            for (var i = 0; i < count; i++)
            {
                UpdateBindingValues(VisualTreeHelper.GetChild(obj, i), isUpdateSource);
            }
        }

        /// <summary>
        /// Принудительно обновляет значения элементов управления
        /// </summary>
        /// <param name="control"></param>
        /// <param name="isUpdateSource">true - обновить источник данных и цели привзяки, false - обновить только цели</param>
        public static void UpdateAllValues(this Control control, bool isUpdateSource)
        {
            UpdateBindingValues(control, isUpdateSource);
        }

        public static void InitializeControlDefaults<T>(T control, object dataContextValue = null)
            where T : Control, IComponentConnector
        {
            var dispatcher = control.Dispatcher;
            control.SnapsToDevicePixels = true;

            // The DataContext is queued at Loaded priority instead of being set at once; a null
            // value leaves DataContext unchanged.
            if (dataContextValue != null)
                dispatcher.BeginInvoke((Action)(() => control.DataContext = dataContextValue), DispatcherPriority.Loaded);

            if (control is not Window window) return;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Background = SystemColors.ControlBrush;
        }

        /// <summary>
        /// Проверяет правильность данных во всех потомках данного объекта
        /// </summary>
        /// <param name="parent">объект </param>
        /// <returns></returns>
        public static bool IsValid(this DependencyObject parent)
        {
            // A disabled element counts as valid together with its whole subtree, so errors in
            // disabled parts never make IsValid false.
            if (parent is FrameworkElement element && element.IsEnabled == false)
                return true;


            if (Validation.GetHasError(parent))
                return false;

            if (parent is TabItem item)
            {
                if (item.Content is DependencyObject child)
                    if (!child.IsValid())
                        return false;
            }

            // Depth-first; the first error found ends the walk with false.
            for (var i = 0; i != VisualTreeHelper.GetChildrenCount(parent); ++i)
                if (!IsValid(VisualTreeHelper.GetChild(parent, i)))
                    return false;

            return true;
        }
    }
}

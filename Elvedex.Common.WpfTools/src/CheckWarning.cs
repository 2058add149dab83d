/*
 * Attached properties mark a control with a warning and its message, and a handler fills them in
 * from the control's data context. The handler reads the property name attached to the control and
 * looks up that property on the DataContext by reflection. It stores the string value as the
 * warning, and a non-empty string sets HasWarning. While a validation error is present, the
 * warning is not recomputed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Elvedex.Common.WpfTools
{
    public static class CheckWarning
    {
        #region Dependency Propeties
        // Using a DependencyProperty as the backing store for HasWarning.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HasWarningProperty =
            DependencyProperty.RegisterAttached(
                "HasWarning", typeof(bool), typeof(CheckWarning));

        // Using a DependencyProperty as the backing store for WarningMessage.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WarningMessageProperty =
            DependencyProperty.RegisterAttached(
                "WarningMessage", typeof(string), typeof(CheckWarning));


        /// <summary>
        /// Names the view-model property whose string value holds the warning text for the control
        /// this is attached to.
        /// </summary>
        public static readonly DependencyProperty WarningPropertyNameProperty =
            DependencyProperty.RegisterAttached("WarningPropertyName", typeof(string), typeof(CheckWarning));

        #endregion

        #region Properties

        public static bool GetHasWarning(UIElement element)
        {
            return (bool)element.GetValue(HasWarningProperty);
        }

        public static string GetWarningMessage(UIElement element)
        {
            return (string)element.GetValue(WarningMessageProperty);
        }

        public static string GetWarningPropertyName(UIElement element)
        {
            return (string)element.GetValue(WarningPropertyNameProperty);
        }

        public static void SetHasWarning(UIElement element, bool value)
        {
            element.SetValue(HasWarningProperty, value);
        }

        public static void SetWarningMessage(UIElement element, string value)
        {
            element.SetValue(WarningMessageProperty, value);
        }

        public static void SetWarningPropertyName(UIElement element, string value)
        {
            element.SetValue(WarningPropertyNameProperty, value);
        }

        #endregion

        #region Methods



        /// <summary>
        /// Takes DataTransferEventArgs, so it fits a binding's TargetUpdated or SourceUpdated
        /// events; only Control targets are handled.
        /// </summary>
        public static void UpdateWarningView(object sender, DataTransferEventArgs e)
        {
            if (e.TargetObject is not Control targetObject) { return; }

            // With a validation error, the background turns white and the tooltip is cleared,
            // while HasWarning and WarningMessage keep their previous values.
            if (Validation.GetHasError(targetObject))
            {
                // если есть ошибка стираем предупреждение
                targetObject.Background = Brushes.White;
                targetObject.ToolTip = DependencyProperty.UnsetValue;
                return;
            }

            var propertyName = GetWarningPropertyName(targetObject);
            var dataContext = targetObject.DataContext;
            if (dataContext == null) return;

            // Example: WarningPropertyName "PriceWarning" reads DataContext.PriceWarning; a value
            // of "too high" gives HasWarning true, while null or empty gives false.
            var item = dataContext.GetType().GetProperty(propertyName);
            var value = (string)item.GetValue(dataContext, null);

            var hasWarning = !string.IsNullOrEmpty(value);
            SetHasWarning(targetObject, hasWarning);
            SetWarningMessage(targetObject, value);
        }
        #endregion
    }
}

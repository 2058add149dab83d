/*
 * A ContentControl that adds one bindable boolean dependency property; nothing in this class reads
 * it, so it has effect only where styles, templates or bindings use it.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt
{
    public class ChartContentControl : ContentControl
    {
        public bool ToggleVisibilityForVirtualizationSetting
        {
            get { return (bool)GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
            set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
        }

        /// <summary>
        /// The default of true means the property reads true until a setter, style or binding
        /// changes it.
        /// </summary>
        public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty =
                DependencyProperty.Register("ToggleVisibilityForVirtualizationSetting", 
                typeof(bool), 
                typeof(ChartContentControl),
                new PropertyMetadata(true));
    }
}

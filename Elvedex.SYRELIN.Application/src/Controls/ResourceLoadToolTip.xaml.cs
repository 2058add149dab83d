using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Popup of a day of a resource load chart: the resource (when ShowResource), the date and the
    /// hours planned against the hours of the working day.
    /// </summary>
    public partial class ResourceLoadToolTip : UserControl
    {
        public static readonly DependencyProperty WorkDayProperty =
            DependencyProperty.Register(nameof(WorkDay), typeof(object), typeof(ResourceLoadToolTip), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowResourceProperty =
            DependencyProperty.Register(nameof(ShowResource), typeof(bool), typeof(ResourceLoadToolTip),
                new PropertyMetadata(false, (d, e) => ((ResourceLoadToolTip)d).ResourceText.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public ResourceLoadToolTip()
        {
            InitializeComponent();
            ResourceText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The day shown (a WorkDay of the load chart).
        /// </summary>
        public object WorkDay
        {
            get => GetValue(WorkDayProperty);
            set => SetValue(WorkDayProperty, value);
        }

        public bool ShowResource
        {
            get => (bool)GetValue(ShowResourceProperty);
            set => SetValue(ShowResourceProperty, value);
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt;

namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Slider of the time scale of a gantt chart: 0 shows the narrowest time units the chart
    /// allows, 100 the widest. The value is kept as a byte in the user's settings.
    /// </summary>
    public partial class GanttChartScaleControl : UserControl
    {
        private GanttBase _gantt;

        public GanttChartScaleControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chart scaled; setting it applies the current value at once.
        /// </summary>
        public GanttBase Gantt
        {
            get => _gantt;
            set
            {
                _gantt = value;
                ApplyScale();
            }
        }

        public byte ScaleValue
        {
            get => (byte)ScaleSlider.Value;
            set => ScaleSlider.Value = value;
        }

        private void ScaleSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ApplyScale();
        }

        private void ApplyScale()
        {
            if (_gantt == null)
            {
                return;
            }
            var min = _gantt.BaseTimeUnitWidthMinimum;
            var max = _gantt.BaseTimeUnitWidthMaximum;
            _gantt.BaseTimeUnitWidth = min + (max - min) * ScaleSlider.Value / ScaleSlider.Maximum;
        }
    }
}

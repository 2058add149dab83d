/*
 * Keeps a Slider and a GanttBase's BaseTimeUnitWidth in step, in both directions, on a logarithmic
 * scale. Moving the slider converts its value and asks the Gantt to validate and apply the width.
 * A Zoomed event from the Gantt converts the width back and moves the slider. A flag stops the
 * slider update from feeding back into the Gantt.
 */
namespace MelleRa.Windows.Controls.Gantt.View
{
    using MelleRa.Windows.Controls.Gantt.ValueConverters;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Binds an instance of the ZoomSlider to a Gantt
    /// </summary>
    public class ZoomSliderBinder
    {
        // Member Variables _________

        private Slider ZoomSlider;
        private GanttBase GanttBase;
        /// <summary>
        /// This flag is true only while UpdateZoomValues writes slider properties. It makes the
        /// resulting ValueChanged calls leave the Gantt untouched.
        /// </summary>
        private bool _ignoreZoomValueChange = false;

        // Constructor ______________

        /// <summary>
        /// Initializes a new instance of the ZoomSliderBinder class.
        /// </summary>
        public ZoomSliderBinder(Slider zoomSlider, GanttBase gantt)
        {
            if (zoomSlider == null)
                throw new Exception("zoomSlider cannot be null in the call to ZoomSliderBinder.");

            GanttBase = gantt;

            ZoomSlider = zoomSlider;
            ZoomSlider.ValueChanged += zoomSlider_ValueChanged;
            Binding b = new Binding("Value");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new ZoomSliderTooltipText(ZoomSlider);
            ZoomSlider.SetBinding(ToolTipService.ToolTipProperty, b);
            GanttBase.Zoomed += GanttBase_Zoomed;

            UpdateZoomValues();
        }

        private void GanttBase_Zoomed(object sender, ZoomedEventArgs args)
        {
            // A hidden slider is not repositioned on zoom.
            if (ZoomSlider.Visibility == Visibility.Visible)
            {
                UpdateZoomValues();
            }
        }

        private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double val = e.NewValue;

            if (GanttBase != null && !_ignoreZoomValueChange)
            {
                val = ConvertSliderValueToZoomValue(val);

                GanttBase.ValidateAndSetBaseTimeUnitWidth(val);
            }
        }

        /// <summary>
        /// This maps the slider range linearly onto the log of the width range. For example, with a
        /// slider from 1 to 50 and widths from 10 to 1000, each step adds ln(100)/49 to the log.
        /// Slider 25.5 gives exp(ln 10 + ln 100 / 2) = 100, the geometric midpoint.
        /// </summary>
        private double ConvertSliderValueToZoomValue(double sliderVal)
        {
            double sliderMLVal = ZoomSlider.Minimum;
            double sliderMGVal = ZoomSlider.Maximum;
            double minBTUW = Math.Log(GanttBase.BaseTimeUnitWidthMinimum);
            double rangeBTUW = (Math.Log(GanttBase.BaseTimeUnitWidthMaximum) - minBTUW) / (sliderMGVal - sliderMLVal);
            return Math.Exp(minBTUW + rangeBTUW * (sliderVal - sliderMLVal));
        }

        private double ConvertZoomValueToSliderValue(double zoomVal)
        {
            double sliderMLVal = ZoomSlider.Minimum;
            double sliderMGVal = ZoomSlider.Maximum;
            double minBTUW = Math.Log(GanttBase.BaseTimeUnitWidthMinimum);
            double rangeBTUW = (Math.Log(GanttBase.BaseTimeUnitWidthMaximum) - minBTUW) / (sliderMGVal - sliderMLVal);
            // This is the exact inverse of ConvertSliderValueToZoomValue, so width 100 in the
            // example maps back to 25.5.
            return ((Math.Log(zoomVal) - minBTUW) / rangeBTUW) + sliderMLVal;
        }

        /// <summary>
        /// Updates the zoom values.
        /// </summary>
        public void UpdateZoomValues()
        {
            double btuw = GanttBase.BaseTimeUnitWidth;
            _ignoreZoomValueChange = true;
            try
            {
                // The bounds are reset on every update and are set before Value, so the conversion
                // reads these 1 and 50 bounds.
                ZoomSlider.Minimum = 1;
                ZoomSlider.Maximum = 50;
                ZoomSlider.Value = ConvertZoomValueToSliderValue(btuw);
            }
            finally
            {
                // The finally block clears the flag even if setting a slider property throws, so
                // later user moves still reach the Gantt.
                _ignoreZoomValueChange = false;
            }
        }
    }
}

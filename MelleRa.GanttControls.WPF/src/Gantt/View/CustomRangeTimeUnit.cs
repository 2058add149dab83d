namespace MelleRa.Windows.Controls.Gantt.View
{
    using System.Windows;

    /// <summary>
    /// CustomRangeTimeUnit
    /// </summary>
    public class CustomRangeTimeUnit : DependencyObject
    {
        /// <summary>
        /// Gets the width.
        /// </summary>
        public double Width { get; private set; }

        /// <summary>
        /// Gets the canvas left.
        /// </summary>
        public double CanvasLeft { get; private set; }

        /// <summary>
        /// Gets the content template.
        /// </summary>
        public DataTemplate ContentTemplate
        {
            // Read from CustomRangeInfo on every access, so customRangeInfo must be non-null.
            get { return CustomRangeInfo.DataTemplate; }
        }

        /// <summary>
        /// Gets the custom range info.
        /// </summary>
        public CustomRangeInfo CustomRangeInfo { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomRangeTimeUnit"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="canvasLeft">The canvas left.</param>
        /// <param name="customRangeInfo">The custom range info.</param>
        public CustomRangeTimeUnit(double width, double canvasLeft, CustomRangeInfo customRangeInfo)
        {
            // Pixel width and left offset are fixed at construction. A change of zoom or view
            // needs new instances, which UpdateTimeUnits creates.
            this.Width = width;
            this.CanvasLeft = canvasLeft;
            this.CustomRangeInfo = customRangeInfo;
        }
    }
}

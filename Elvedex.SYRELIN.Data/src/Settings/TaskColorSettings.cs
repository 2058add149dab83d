/*
 * Defines default task colors and shared brushes for drawing tasks, plus an XML-serializable
 * settings object whose five editable values start at those defaults. Callers read the static
 * members directly, while instances carry the user's choices. XmlSerializer builds an instance
 * through the parameterless constructor first, so any value missing from the XML keeps its
 * default.
 */
using System.Windows.Media;
using Elvedex.Common.Annotations;
using Ru.SYRELIN.Localization;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Settings
{
    public class TaskColorSettings : ISettings
    {
        public static readonly Color DefaultOutOfDateTaskColor = Color.FromArgb(255, 211, 47, 47);

        /// <summary>
        /// An alpha of 128 out of 255 makes the bar about half transparent, while the matching
        /// progress color uses 255.
        /// </summary>
        public static readonly Color DefaultDefaultTaskColor = Color.FromArgb(128, 2, 136, 209);

        /// <summary>
        /// Static fields initialize in declaration order, so each brush must stay below the color
        /// it wraps, or it is built from default(Color). All instances share these brushes, and
        /// setting TaskColor does not change them.
        /// </summary>
        public static readonly SolidColorBrush DefaultTaskBarBrush = new SolidColorBrush(DefaultDefaultTaskColor);

        public static readonly Color DefaultProgressBarAndStrokeTaskColor = Color.FromArgb(255, 2, 136, 209);

        public static readonly SolidColorBrush DefaultProgressBarAndStrokeTaskBrush = new SolidColorBrush(DefaultProgressBarAndStrokeTaskColor);

        public static readonly Color DefaultHotTaskColor = Color.FromArgb(128, 211, 47, 47);

        public static readonly Color DefaultInActiveTaskColor = Colors.Gainsboro;

        public static readonly int DefaultQuantityHotDays = 1;

        /// <summary>
        /// This color and those below have no instance property, so they are fixed rather than
        /// user-editable.
        /// </summary>
        public static readonly Color WorkComplitionColor = Color.FromArgb(128,0, 200, 83);

        public static readonly SolidColorBrush WorkComplitionBrush = new SolidColorBrush(WorkComplitionColor);

        public static readonly Color WorkComplitionBorderColor = Color.FromArgb(255,0, 200, 83);

        public static readonly SolidColorBrush WorkComplitionBorderBrush = new SolidColorBrush(WorkComplitionBorderColor);

        public static readonly Color BaselineColor = Color.FromArgb(255, 120, 144, 156);

        public static readonly SolidColorBrush BaselineBrush = new SolidColorBrush(BaselineColor);

        public static readonly Color SummaryTaskColor = Color.FromArgb(255, 69, 90, 100);

        public static readonly SolidColorBrush SummaryTaskBrush = new SolidColorBrush(SummaryTaskColor);

        public TaskColorSettings()
        {
            OutOfDateTaskColor = DefaultOutOfDateTaskColor;
            QuantityHotDays = DefaultQuantityHotDays;
            TaskColor = DefaultDefaultTaskColor;
            HotTaskColor = DefaultHotTaskColor;

            ProgressBarAndStrokeTaskColor = DefaultProgressBarAndStrokeTaskColor;

            // The header is a fixed literal here, unlike the resource lookup in
            // CompleteWorkSettings.
            Header = "Задачи";

            ColorsCollection = GlobalSettings.GetAvailableColors();
        }

        [XmlIgnore]
        public string Header { get; private set; }

        public Color OutOfDateTaskColor { get; set; }

        public Color HotTaskColor { get; set; }

        public Color TaskColor { get; set; }

        public Color ProgressBarAndStrokeTaskColor { get; set; }

        public int QuantityHotDays { get; set; }

        [XmlIgnore]
        public System.Collections.ObjectModel.ObservableCollection<Xceed.Wpf.Toolkit.ColorItem> ColorsCollection
        {
            get; private set;
        }
    }
}

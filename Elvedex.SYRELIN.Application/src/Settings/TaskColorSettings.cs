/*
 * Holds the user-adjustable task-bar colours and the hot-day count, seeded from static defaults in
 * the constructor. Alongside them sit fixed colours and brushes for work completion, baselines and
 * summary tasks. Only the instance colours and QuantityHotDays are written to XML. Header and the
 * palette are ignored and rebuilt by the constructor on each load.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Xml.Serialization;

using Elvedex.SYRELIN.Data.Settings;

using Xceed.Wpf.Toolkit;

namespace Elvedex.SYRELIN.Application.Settings
{
    public class TaskColorSettings : ISettings
    {
        public static readonly Color DefaultOutOfDateTaskColor = Color.FromArgb(0xff, 0xd3, 0x2f, 0x2f);
        public static readonly Color DefaultDefaultTaskColor = Color.FromArgb(0x80, 0x02, 0x88, 0xd1);
        /// <summary>
        /// Static initializers run in textual order, so each brush must stay below the colour it
        /// wraps; moved above it, the brush would be built from default(Color), with every channel
        /// zero.
        /// </summary>
        public static readonly SolidColorBrush DefaultTaskBarBrush = new SolidColorBrush(DefaultDefaultTaskColor);
        public static readonly Color DefaultProgressBarAndStrokeTaskColor = Color.FromArgb(0xff, 0x02, 0x88, 0xd1);
        public static readonly SolidColorBrush DefaultProgressBarAndStrokeTaskBrush = new SolidColorBrush(DefaultProgressBarAndStrokeTaskColor);
        public static readonly Color DefaultHotTaskColor = Color.FromArgb(0x80, 0xd3, 0x2f, 0x2f);
        public static readonly Color DefaultInActiveTaskColor = Colors.Gainsboro;
        public static readonly int DefaultQuantityHotDays = 1;

        public static readonly Color WorkComplitionColor = Color.FromArgb(0x80, 0x00, 0xc8, 0x53);
        public static readonly SolidColorBrush WorkComplitionBrush = new SolidColorBrush(WorkComplitionColor);
        public static readonly Color WorkComplitionBorderColor = Color.FromArgb(0xff, 0x00, 0xc8, 0x53);
        public static readonly SolidColorBrush WorkComplitionBorderBrush = new SolidColorBrush(WorkComplitionBorderColor);

        public static readonly Color  BaselineColor = Color.FromArgb(0xff, 0x78, 0x90, 0x9c);
        public static readonly SolidColorBrush BaselineBrush = new SolidColorBrush(BaselineColor);

        public static readonly Color SummaryTaskColor = Color.FromArgb(0xff, 0x45, 0x5a, 0x64);
        public static readonly SolidColorBrush SummaryTaskBrush = new SolidColorBrush(SummaryTaskColor);

        /// <summary>
        /// Assigning every serialized property here means values absent from a saved file fall back
        /// to these defaults after XML deserialization.
        /// </summary>
        public TaskColorSettings()
        {
            OutOfDateTaskColor = DefaultOutOfDateTaskColor;
            QuantityHotDays = DefaultQuantityHotDays;
            TaskColor = DefaultDefaultTaskColor;
            HotTaskColor = DefaultHotTaskColor;
            ProgressBarAndStrokeTaskColor = DefaultProgressBarAndStrokeTaskColor;
            // The header is a fixed literal here, while CompleteWorkSettings reads its header from
            // localized resources.
            Header = "Задачи";
            ColorsCollection = GlobalStyleSettings.GetAvailableColors();
        }

        [XmlIgnore]
        public string Header { get; private set; }
        public Color OutOfDateTaskColor { get; set; }
        public Color HotTaskColor { get; set; }
        public Color TaskColor { get; set; }
        public Color ProgressBarAndStrokeTaskColor { get; set; }
        public int QuantityHotDays { get; set; }

        [XmlIgnore]
        public ObservableCollection<ColorItem> ColorsCollection { get; private set; }
    }
}

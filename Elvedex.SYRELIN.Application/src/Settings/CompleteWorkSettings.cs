/*
 * Holds the three colour settings for the actual-progress display. Each colour gets a fixed
 * default in the constructor, alongside a header and a picker palette that XML serialization
 * ignores. XmlSerializer runs the parameterless constructor before it applies stored values, so
 * any colour missing from saved data keeps its default. The palette comes from
 * GlobalStyleSettings.GetAvailableColors, so it is a separate collection for each instance.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Xml.Serialization;

using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Data.Settings;

using Xceed.Wpf.Toolkit;

namespace Elvedex.SYRELIN.Application.Settings
{
    public class CompleteWorkSettings : ISettings
    {
        private readonly Color _defaultOutOfDateTaskColor = Color.FromRgb(0xff, 0x44, 0x4b);
        private readonly Color _defaultCompleteTaskColor = Color.FromRgb(0x59, 0x64, 0xff);
        private readonly Color _defaultPlannedTaskColor = Color.FromRgb(0x26, 0x97, 0x55);

        public CompleteWorkSettings()
        {
            Header = Resources.ActualProgress;
            ColorsCollection = GlobalStyleSettings.GetAvailableColors();

            OutOfDateTaskColor = _defaultOutOfDateTaskColor;
            CompleteTaskColor = _defaultCompleteTaskColor;
            PlannedTaskColor = _defaultPlannedTaskColor;
        }

        [XmlIgnore]
        public string Header { get; private set; }
        [XmlIgnore]
        public ObservableCollection<ColorItem> ColorsCollection { get; private set; }
        public Color OutOfDateTaskColor { get; set; }
        public Color CompleteTaskColor { get; set; }
        public Color PlannedTaskColor { get; set; }
    }
}

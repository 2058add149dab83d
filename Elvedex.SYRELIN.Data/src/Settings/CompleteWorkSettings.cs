/*
 * Holds the three editable task colors for the actual-progress view, along with a display header
 * and the palette offered for picking, as an XML-serializable settings object. The constructor
 * sets every member, so a deserialized instance starts from the defaults and only the stored
 * colors replace them.
 */
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Elvedex.Common.Annotations;
using Ru.SYRELIN.Localization;

namespace Elvedex.SYRELIN.Data.Settings
{
    public class CompleteWorkSettings : ISettings
    {
        /// <summary>
        /// These are per-instance defaults, and FromRgb gives each of them full opacity.
        /// </summary>
        private readonly Color _defaultOutOfDateTaskColor = Color.FromRgb(255, 68, 75);

        private readonly Color _defaultCompleteTaskColor = Color.FromRgb(89, 100, 255);

        private readonly Color _defaultPlannedTaskColor = Color.FromRgb(38, 151, 85);

        public CompleteWorkSettings()
        {
            Header = Ru.SYRELIN.Localization.Properties.Resources.ActualProgress;

            ColorsCollection = GlobalSettings.GetAvailableColors();

            OutOfDateTaskColor = _defaultOutOfDateTaskColor;
            CompleteTaskColor = _defaultCompleteTaskColor;
            PlannedTaskColor = _defaultPlannedTaskColor;
        }

        /// <summary>
        /// XmlSerializer skips this and the palette, so both always come from the constructor and
        /// never from saved XML.
        /// </summary>
        [XmlIgnore]
        public string Header { get; private set; }

        [XmlIgnore]
        public System.Collections.ObjectModel.ObservableCollection<Xceed.Wpf.Toolkit.ColorItem> ColorsCollection
        {
            get;
            private set;
        }

        public Color OutOfDateTaskColor
        {
            get;
            set;
        }

        public Color CompleteTaskColor
        {
            get;
            set;
        }

        public Color PlannedTaskColor
        {
            get;
            set;
        }
    }
}

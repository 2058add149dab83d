/*
 * Groups the task and actual-progress colour settings into one object and supplies the colour
 * palette that both settings classes load for their pickers. The constructor creates both child
 * settings, so each starts with its own defaults and neither is null after construction. The
 * setters let a loaded or edited object replace them. GetAvailableColors is static and builds a
 * new collection on every call, which is why each settings instance receives a palette it can
 * change independently.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;

namespace Elvedex.SYRELIN.Application.Settings
{
    public class GlobalStyleSettings
    {
        public ObservableCollection<ColorItem> ColorsCollection { get; private set; }


        /// <summary>
        /// Both children are created here rather than on first use, so code that reads
        /// TaskColorSettings or CompleteWorkSettings right after construction gets default colours
        /// instead of null.
        /// </summary>
        public GlobalStyleSettings()
        {
            TaskColorSettings = new TaskColorSettings();
            CompleteWorkSettings = new CompleteWorkSettings();
        }

        public TaskColorSettings TaskColorSettings { get; set; }
        public CompleteWorkSettings CompleteWorkSettings { get; set; }


        /// <summary>
        /// Returns a new ObservableCollection on each call, never a cached one, so callers may add
        /// or remove entries without affecting other holders. Every ColorItem is given a null name,
        /// so a picker shows these entries only by their colour. The entries are fixed RGB values,
        /// fully opaque because Color.FromRgb sets alpha to 255, and a picker lists them in the
        /// order they are written here.
        /// </summary>
        public static ObservableCollection<ColorItem> GetAvailableColors()
        {
            return new ObservableCollection<ColorItem>
            {
                new ColorItem(Color.FromRgb(0x00, 0x00, 0x00), null),
                new ColorItem(Color.FromRgb(0x33, 0x00, 0x19), null),
                new ColorItem(Color.FromRgb(0x19, 0x00, 0x33), null),
                new ColorItem(Color.FromRgb(0x00, 0x00, 0x33), null),
                new ColorItem(Color.FromRgb(0x00, 0x19, 0x33), null),
                new ColorItem(Color.FromRgb(0x00, 0x33, 0x33), null),
                new ColorItem(Color.FromRgb(0x00, 0x33, 0x00), null),
                new ColorItem(Color.FromRgb(0x33, 0x33, 0x00), null),
                new ColorItem(Color.FromRgb(0x33, 0x19, 0x00), null),
                new ColorItem(Color.FromRgb(0x33, 0x00, 0x00), null),
                new ColorItem(Color.FromRgb(0x40, 0x40, 0x40), null),
                new ColorItem(Color.FromRgb(0x99, 0x00, 0x4c), null),
                new ColorItem(Color.FromRgb(0x4c, 0x00, 0x99), null),
                new ColorItem(Color.FromRgb(0x00, 0x00, 0x99), null),
                new ColorItem(Color.FromRgb(0x00, 0x4c, 0x99), null),
                new ColorItem(Color.FromRgb(0x00, 0x99, 0x99), null),
                new ColorItem(Color.FromRgb(0x00, 0x99, 0x00), null),
                new ColorItem(Color.FromRgb(0x99, 0x99, 0x00), null),
                new ColorItem(Color.FromRgb(0x99, 0x4c, 0x00), null),
                new ColorItem(Color.FromRgb(0x99, 0x00, 0x00), null),
                new ColorItem(Color.FromRgb(0x80, 0x80, 0x80), null),
                new ColorItem(Color.FromRgb(0xff, 0x00, 0x7f), null),
                new ColorItem(Color.FromRgb(0x7f, 0x00, 0xff), null),
                new ColorItem(Color.FromRgb(0x00, 0x00, 0xff), null),
                new ColorItem(Color.FromRgb(0x00, 0x80, 0xff), null),
                new ColorItem(Color.FromRgb(0x00, 0xff, 0xff), null),
                new ColorItem(Color.FromRgb(0x00, 0xff, 0x00), null),
                new ColorItem(Color.FromRgb(0xff, 0xff, 0x00), null),
                new ColorItem(Color.FromRgb(0xff, 0x80, 0x00), null),
                new ColorItem(Color.FromRgb(0xff, 0x00, 0x00), null),
                new ColorItem(Color.FromRgb(0xc0, 0xc0, 0xc0), null),
                new ColorItem(Color.FromRgb(0xff, 0x66, 0xb2), null),
                new ColorItem(Color.FromRgb(0xb2, 0x66, 0xff), null),
                new ColorItem(Color.FromRgb(0x66, 0x66, 0xff), null),
                new ColorItem(Color.FromRgb(0x66, 0xb2, 0xff), null),
                new ColorItem(Color.FromRgb(0x66, 0xff, 0xff), null),
                new ColorItem(Color.FromRgb(0x66, 0xff, 0x66), null),
                new ColorItem(Color.FromRgb(0xff, 0xff, 0x66), null),
                new ColorItem(Color.FromRgb(0xff, 0xb2, 0x66), null),
                new ColorItem(Color.FromRgb(0xff, 0x66, 0x66), null),
                new ColorItem(Color.FromRgb(0xff, 0xff, 0xff), null),
                new ColorItem(Color.FromRgb(0xff, 0xcc, 0xe5), null),
                new ColorItem(Color.FromRgb(0xe5, 0xcc, 0xff), null),
                new ColorItem(Color.FromRgb(0xcc, 0xcc, 0xff), null),
                new ColorItem(Color.FromRgb(0xcc, 0xe5, 0xff), null),
                new ColorItem(Color.FromRgb(0xcc, 0xff, 0xff), null),
                new ColorItem(Color.FromRgb(0xcc, 0xff, 0xcc), null),
                new ColorItem(Color.FromRgb(0xff, 0xff, 0xcc), null),
                new ColorItem(Color.FromRgb(0xff, 0xe5, 0xcc), null),
                new ColorItem(Color.FromRgb(0xff, 0xcc, 0xcc), null),
            };
        }

    }
}

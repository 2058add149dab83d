// Stand-in for Telerik UI for WPF: theme, palette and localization settings of Telerik.Windows.Controls that the windows set at start-up.
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class Theme
    {
    }

    public class Windows8Theme : Theme
    {
    }

    /// <summary>
    /// The theme that all controls take unless set otherwise.
    /// </summary>
    public static class StyleManager
    {
        public static Theme ApplicationTheme { get; set; }
    }

    /// <summary>
    /// The colours of the Windows8 theme; Palette is the one instance shared by all controls.
    /// </summary>
    public class Windows8Palette
    {
        public static Windows8Palette Palette { get; } = new Windows8Palette();

        public Color AccentColor { get; set; }

        public Color BasicColor { get; set; }

        public Color StrongColor { get; set; }
    }

    /// <summary>
    /// The source of the controls' texts; Manager is the one in use.
    /// </summary>
    public class LocalizationManager
    {
        public static LocalizationManager Manager { get; set; } = new LocalizationManager();

        /// <summary>
        /// The text of a control's key; null keeps the control's built-in text.
        /// </summary>
        public virtual string GetStringOverride(string key)
        {
            return null;
        }
    }
}

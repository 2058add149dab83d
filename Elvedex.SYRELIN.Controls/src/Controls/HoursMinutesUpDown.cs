using Xceed.Wpf.Toolkit;

namespace Elvedex.SYRELIN.Controls.Controls
{
    /// <summary>
    /// Up-down field for a work time in hours (Value, e.g. 8 or 7.5).
    /// </summary>
    public class HoursMinutesUpDown : DoubleUpDown
    {
    }
}

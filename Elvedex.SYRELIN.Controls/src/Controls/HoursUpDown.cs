using Xceed.Wpf.Toolkit;

namespace Elvedex.SYRELIN.Controls.Controls
{
    /// <summary>
    /// Up-down field for an effort in hours.
    /// </summary>
    public class HoursUpDown : DoubleUpDown
    {
    }
}

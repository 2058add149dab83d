// Stand-in for Telerik UI for WPF: Telerik.Windows.Controls.DropPosition, where a dragged item lands relative to the item under it.
namespace Telerik.Windows.Controls
{
    public enum DropPosition
    {
        Before,
        Inside,
        After
    }
}

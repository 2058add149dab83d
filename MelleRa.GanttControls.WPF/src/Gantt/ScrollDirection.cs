/*
 * Four scroll directions: the two vertical ones, then the two horizontal ones.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    public enum ScrollDirection
    {
        Up,
        Down,
        Left,
        Right
    }
}

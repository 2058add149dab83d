/*
 * An empty Control subclass that declares no members of its own.
 */
namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    public class NumericUpDown : System.Windows.Controls.Control
    {
    }
}

/*
 * An empty interface that types can implement as a marker.
 */
namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public interface ICanClearBindings
    {
    }
}

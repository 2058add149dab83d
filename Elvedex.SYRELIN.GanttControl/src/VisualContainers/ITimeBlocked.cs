/*
 * Reports, through a read-only flag, whether an item's time is blocked.
 */
namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
    public interface ITimeBlocked
    {
        bool IsTimeBlocked { get; }
    }
}

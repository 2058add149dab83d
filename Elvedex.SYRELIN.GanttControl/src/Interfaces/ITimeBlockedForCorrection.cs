/*
 * Holds per-edge flags; the resize behavior refuses to drag a start or end that is flagged.
 */
namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface ITimeBlockedForCorrection
    {
        bool IsStartTimeBlockedForCorrection { get; set; }
        bool IsEndTimeBlockedForCorrection { get; set; }
    }
}

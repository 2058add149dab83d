/*
 * Holds a settable flag that marks an activity as the project activity.
 */
namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface ISyrelinProjectActivity
    {
        bool IsProjectActivity { get; set; }
    }
}

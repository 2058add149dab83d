/*
 * An object that is linked to a plan activity through SetBoundActivity and unlinked through
 * DisposeBoundLink.
 */
namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface IPlanActivityBoundObject : IActivityAttributesChanged, IPlanResource, ISyrelinProjectActivity
    {
        void SetBoundActivity(IPlanActivity activity);
        void DisposeBoundLink();
    }
}

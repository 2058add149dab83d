/*
 * Plan activity that creates its children as more SimplePlanActivity instances sharing its Model,
 * and whose bound-link methods do nothing.
 */
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.Models
{
	public class SimplePlanActivity : BasePlanActivity, IPlanActivityBoundObject, IActivityAttributesChanged, IPlanResource, ISyrelinProjectActivity
	{
		public SimplePlanActivity(IPlanGanttModel model) : base(model)
		{
		}

		public override IPlanActivity CreateNewChildActivity(IPlanActivityBoundObject optionalArg)
		{
			// optionalArg is ignored; the child is added to ChildActivities before it is returned,
			// so callers receive an activity that is already attached.
			SimplePlanActivity newActivity = new SimplePlanActivity(Model);
			ChildActivities.Add(newActivity);
			return newActivity;
		}

		public Resource Resource { get; }

		public void SetBoundActivity(IPlanActivity activity)
		{
			//NOOP
		}

		public void DisposeBoundLink()
		{
			//NOOP
		}
	}
}

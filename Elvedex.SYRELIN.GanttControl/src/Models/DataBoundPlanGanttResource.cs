/*
 * Presents an IPlanResource as a Gantt resource whose name, ID and schedule are read live from the
 * wrapped object's Resource, and each read gives null when Resource or its Calendar is missing.
 */
using Elvedex.SYRELIN.GanttControl.Interfaces;

using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.GanttControls.HierarchicalModel;

namespace Elvedex.SYRELIN.GanttControl.Models
{
	public class DataBoundPlanGanttResource : BaseGanttResource
	{
		private readonly IPlanResource _boundObj;
		
		public DataBoundPlanGanttResource(IPlanResource boundObject)
		{
			_boundObj = boundObject;
		}

		public override string ToString()
		{
			return ResourceName;
		}

		public override string ResourceName
		{
			get
            {
                return _boundObj.Resource?.Name;
            }
			set
			{
				// A rename is written back only when the value differs and a Resource exists;
				// otherwise it is ignored.
				if (ResourceName != value && _boundObj.Resource != null)
					_boundObj.Resource.Name = value;
			}
		}

		public override string ResourceID
		{
			get
            {
                return _boundObj.Resource?.ResourceIdString;
            }
			set
			{
				// The ID, like Schedule below, is read-only through this wrapper, so assigning it
				// throws.
				throw new System.Exception("Chaging the bound resource's ID via DataBoundGanttResource.ResourceID property is not supported.");
			}
		}

        public override WorkTimeSchedule Schedule
        {
            get
            {
                return _boundObj.Resource?.Calendar?.Schedule;
            }
            set
            {
                throw new System.Exception("Chaging the bound resource's schedule via DataBoundGanttResource.Schedule property is not supported.");
            }
        }
    }
}

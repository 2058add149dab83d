using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.GanttControls.ModelsUtils;

using System.Windows;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Class that supports development of Activity with minimum API Implementation. Expects all direct children of a activity to be supporting Activities
    /// rather than indirect children.
    /// </summary>
    public class SimpleActivity : BaseActivity
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model"></param>
        public SimpleActivity(IGanttModel model)
            : base(model)
        {

        }

        /// <summary>
        /// Expects all direct children of a activity to be supporting Activities
        /// rather than indirect children in order to avoid cycle references.
        /// </summary>
        /// <param name="optionalArg"></param>
        /// <returns></returns>
        public override IActivity CreateNewChildActivity(object optionalArg)
        {
            // The child shares this activity's model and goes straight into ChildActivities, so it
            // is a direct child. optionalArg is not used.
            SimpleActivity act = new SimpleActivity(Model);
            ChildActivities.Add(act);
            return act;
        }
    }
}

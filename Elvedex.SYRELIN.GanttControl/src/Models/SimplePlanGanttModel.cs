/*
 * A model that either creates SimplePlanActivity instances or accepts ones already built, adds
 * them to Activities and raises NewActivityAdded for each with no parent and a child index of -1.
 */
using System;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.GanttControls.ModelsUtils;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models.Addings;

namespace Elvedex.SYRELIN.GanttControl.Models
{
    /// <summary>
    /// Simple class introduced to test the gantt without a database etc.  Conrtains the simplest implementation of IPlanGanttModel interface
    /// </summary>
    public class SimplePlanGanttModel : BasePlanGantt
    {
        /// <summary>
        /// Defaults to the WorkTimeSchedule.Schedule8X5 schedule.
        /// </summary>
        public SimplePlanGanttModel()
            : this(WorkTimeSchedule.Schedule8X5)
        {
        }
        public SimplePlanGanttModel(WorkTimeSchedule schedule)
            : base(schedule)
        {
            
        }


        public override IPlanActivity CreateNewActivity(IPlanActivityBoundObject optionalArg)
        {
            return CreateNewActivity(optionalArg, true);
        }

        public override IPlanActivity CreateNewActivity(IPlanActivityBoundObject optionalArg, bool addToBoundList)
        {
            IPlanActivity result;
            // A supplied activity is added to Activities only when addToBoundList is true, while a
            // freshly created one is added in every case.
            if (optionalArg != null)
            {
                var activity = optionalArg as SimplePlanActivity;
                if (activity != null)
                {
                    result = activity;
                    if (addToBoundList)
                    {
                        Activities.Add(result);
                    }
                }
                else
                {
                    // Any other type throws before the event is raised, so subscribers never see a
                    // rejected object.
                    throw new NotSupportedException(string.Format("Expected type SimpleActivity but encountered type {0} in SimpleGanttModel.CreateNewActivity",optionalArg.GetType()));
                }
            }
            else
            {
                var activity = new SimplePlanActivity(this);
                Activities.Add(activity);
                result = activity;
            }
            // Raised on both the supplied and the created path, including when a supplied activity
            // was not added to Activities.
            OnNewActivityAdded(
                new NewActivityAddedEventArgs(result, null, -1)
                );
            return result;
        }
    }
}

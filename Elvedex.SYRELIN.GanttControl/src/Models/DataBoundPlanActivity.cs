/*
 * A Gantt plan activity whose values come from a bound data object. The constructor links the
 * bound object back to this activity and relays resource-string conversion events raised by its
 * child collection. CreateNewChildActivity adds each new child to that collection before the child
 * pulls its data from the bound object. The baseline, progress and cost properties read the bound
 * object at run time and fall back to MinValue, false, zero or an empty string when it is null.
 * Dispose releases the bound link before base disposal.
 */
using System;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using MelleRa.GanttControls.HierarchicalModel;

namespace Elvedex.SYRELIN.GanttControl.Models
{
    public class DataBoundPlanActivity : BasePlanActivity, ISupportsOverlapInfo, IBaseline, ITaskProgress, ITaskCompletion, ITaskPercentProgress, IProjectCostProgress, ITaskResourceProgress
    {
		private readonly IPlanActivityBoundObject _boundObject;
        private bool _isOverlapping;
		

		public DataBoundPlanActivity(IPlanGanttModel model, IPlanActivityBoundObject boundObject)
			: base(model)
		{
			_boundObject = boundObject;
            // Registers this activity on the bound object so the two stay linked until Dispose
            // calls DisposeBoundLink.
            _boundObject.SetBoundActivity(this);

            IgnoreSelfUpdates = false;
            IgnoreBdUpdates = false;

            ((DataBoundActivitiesCollection)ChildActivities).ConvertResourceListFromResourceString += ChildActivity_ConvertResourceListFromResourceString;			
		}

		public override void Dispose()
		{
            _boundObject?.DisposeBoundLink();

			base.Dispose();
			
		}

		protected override DateTime GetDefaultStartTime()
		{
			var gantt = Model as DataBoundPlanGantt;
			// Without a DataBoundPlanGantt model there is no project date to start from, so
			// MinValue is returned.
			if (gantt == null)
				return DateTime.MinValue;

			// When scheduling is not from the start date, the start is counted back from
			// ProjectEndDate by Effort through the work-time schedule.
			if (gantt.ScheduleFrom != ScheduleFrom.StartDate)
			{
				return Model.WorkTimeSchedule.GetStart(gantt.ProjectEndDate, Effort, null);
			}
			return gantt.ProjectStartDate;
		}

		/// <summary>
		/// Typed dynamic, so members such as BaseStartTime below are resolved at run time and a
		/// missing member fails only when read.
		/// </summary>
		public dynamic DataSource
		{
			get { return _boundObject; }
		}

		private void ChildActivity_ConvertResourceListFromResourceString(object source, ConvertResourceListFromResourceStringEventArgs args)
		{
			OnConvertResourceListFromResourceString(args);
		}


		internal virtual void TransferDataFromBoundToSelf()
		{			
			UpdateIsMileStone();			
		}

		protected override ActivitiesCollection CreateChildActivitiesCollection()
		{
			return new DataBoundActivitiesCollection(this, Model);
		}

		internal void UpdateDuration()
		{
			UpdateEffort(Effort);
		}

		private void ProcessWbsidInData(string wbsInData)
		{
			bool isAutoWbsid = true;
			if (!string.IsNullOrEmpty(wbsInData))
			{				
                // Only a leading '*' followed by at least one character gives an explicit Wbsid,
                // e.g. "*1.2" gives "1.2"; null, empty, a lone "*" or anything else keeps
                // numbering automatic.
                if (wbsInData[0] == '*' && wbsInData.Length > 1)
                {
                    Wbsid = wbsInData.Substring(1);
                    isAutoWbsid = false;
                }                                
			}
			IsAutoWbsid = isAutoWbsid;			
		}

		public override IPlanActivity CreateNewChildActivity(IPlanActivityBoundObject boundObject)
		{
			var dbpa = new DataBoundPlanActivity(Model, boundObject);

			// The child is added before its data is transferred, so UpdateIsMileStone runs while
			// it already sits in this parent's collection.
			ChildActivities.Add(dbpa);
            dbpa.TransferDataFromBoundToSelf();

			return dbpa;
		}

        public bool IsOverlapping
        {
            get
            {
                return _isOverlapping;
            }
            set
            {
                // Equal values return early, so PropertyChanged fires only on a real change.
                if (_isOverlapping == value)
                    return;

                _isOverlapping = value;
                OnPropertyChanged(nameof(IsOverlapping));
            }
        }

        public DateTime StartPlanned => DataSource?.BaseStartTime ?? DateTime.MinValue;

        public DateTime EndPlanned => DataSource?.BaseEndTime ?? DateTime.MinValue;

        public DateTime RealStart => DataSource?.RealStart ?? DateTime.MinValue;

        public DateTime RealEnd => DataSource?.RealEnd ?? DateTime.MinValue;

        public bool ShowCompletedWork => DataSource?.ShowCompletedWork ?? false;

        public DateTime CompletedWorkDate => DataSource?.CompletedWorkDate ?? DateTime.MinValue;

        public double ComplitePercent => DataSource?.ComplitePercent ?? 0;

        public string ResourceName => DataSource?.ResourceName ?? string.Empty;

        /// <summary>
        /// Yields 0 when the source, its ParentPlan or the cost is null, so this nullable property
        /// is never null.
        /// </summary>
        public double? PlannedCost => DataSource?.ParentPlan?.PlannedCost ?? 0;

        public double Budget => DataSource?.Budget ?? 0;
    }


}

namespace MelleRa.Windows.Controls.Gantt.Model
{
	using System;
    using MelleRa.GanttControls.HierarchicalModel;

	/// <summary>
	/// Defines the simple Gantt Model.
	/// </summary>
	public class SimpleGanttModel : BaseGanttModel
    {
        #region [Constructors]

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleGanttModel" /> class.
        /// </summary>
        public SimpleGanttModel() : this(WorkTimeSchedule.Schedule8X5)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleGanttModel" /> class.
        /// </summary>
        /// <param name="schedule">The schedule to use.</param>
        public SimpleGanttModel(WorkTimeSchedule schedule) : base(schedule, null, null)
        {
        }

        #endregion [Constructors]

        #region [overrides]

        /// <summary>
        /// When implemented in a derived class, it handles the creation of a new activity under the specified activity, and adds it to the Activities list.
        /// </summary>
        /// <param name="optionalArg">Optional data to pass in to this function as a second 'argument'.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <returns>Returns the newly added activity if successful; otherwise, returns <c>null</c>.</returns>
        public override IActivity CreateNewActivity(object optionalArg)
        {
            // This overload always adds a supplied activity to Activities straight away.
            return CreateNewActivity(optionalArg, true);
        }

        /// <summary>
        /// When implemented in a derived class, it handles the creation of a new activity under the specified activity, and adds it to the Activities list.
        /// </summary>
        /// <param name="optionalArg">Optional data to pass in to this function as a second 'argument'.</param>
        /// <param name="addToBoundList">Whether to postpone adding the new activity to the activities collection bound to the gantt.
        /// This is useful when the application wants to execute some action in response to boforeNewActivityAdded event handler,
        /// such as override the new data item with default values specific to the application.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        /// <returns>Returns the newly added activity if successful; otherwise, returns <c>null</c>.</returns>
        public override IActivity CreateNewActivity(object optionalArg, bool addToBoundList)
        {
            IActivity newActivity = null;
            if (optionalArg != null)
            {
                // The as-cast yields null for a wrong type, which the else branch below reports.
                SimpleActivity newSimpleActivity = optionalArg as SimpleActivity;
                if (newSimpleActivity != null)
                {
                    newActivity = newSimpleActivity;

					// Normally this line is executed when called via Gantt.CreateNewActivity() to add a new actvity via user action.
					// However if that call has been made with the autoAddToBoundList = false, we want to postpone the actual execution of this line:
					// It will then be invoked by call to Gantt.OnNewActivityAdded().
					if (addToBoundList)
					{
						// When skipped here, adding is left to the caller after the event handlers
						// have run.
						this.Activities.Add(newActivity);
					}
                }
                else
                {
                    // Any non-null argument other than a SimpleActivity is rejected before
                    // anything is added or announced.
                    throw new System.NotSupportedException(string.Format("Expected type SimpleActivity but encountered type {0} in SimpleGanttModel.CreateNewActivity", optionalArg.GetType()));
                }
            }
            else
            {
                SimpleActivity newSimpleActivity = new SimpleActivity(this);

                // A freshly created activity is added at once; addToBoundList only affects a
                // supplied activity.
                this.Activities.Add(newSimpleActivity);

                newActivity = newSimpleActivity;
            };

            // This event fires on both paths, including when adding to Activities was postponed,
            // so handlers may see an activity that is not in the list yet.
            OnNewActivityAdded(new NewActivityAddedEventArgs(newActivity, null, -1));
            return newActivity;
        }
        #endregion [overrides]
    }
}

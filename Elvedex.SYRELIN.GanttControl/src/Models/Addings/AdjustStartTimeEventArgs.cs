using System;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.Models.Addings
{
    #region AdjustStartTimeForConstraintsEventArgs

    /// <summary>
    /// Raised so a handler can adjust an activity's start for its constraints.
    /// </summary>
    public delegate void AdjustStartTimeForConstraintsEventHandler(Object sender, AdjustStartTimeEventArgs args);

    /// <summary>
    /// AdjustType begins as None; a handler sets it to say whether the start or the end takes the
    /// adjustment.
    /// </summary>
    public class AdjustStartTimeEventArgs : EventArgs
    {
        public AdjustStartTimeEventArgs(DateTime newStartTime, IPlanActivity currentActivity)
        {
            this.NewStartTime = newStartTime;
            this.CurrentActivity = currentActivity;
            this.AdjustType = AdjustStartTimeType.None;
        }

        #region Properties
        public AdjustStartTimeType AdjustType { get; set; }

        /// <summary>
        /// Gets the new start time this task is proposed to have due to changes in other activities' schedule.
        /// When there is no such changes, this property will be the same as the original start time of this task's.
        /// </summary>
        public DateTime NewStartTime { get; private set; }

        /// <summary>
        /// Gets the current activity that its new start time will be affected
        /// by the change in its schedule.
        /// </summary>
        public IPlanActivity CurrentActivity { get; private set; }
        #endregion

        #region Type
        public enum AdjustStartTimeType
        {
            None,
            Start,
            End
        }
        #endregion
    }
    #endregion
}

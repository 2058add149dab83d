/*
 * Carries the details of a user-made change to an activity's time: the activity, which kind of
 * change it was, and the time the user set. The constructor sets all three, and they are read-only
 * from outside the class.
 */
namespace Elvedex.SYRELIN.GanttControl.Tools
{
    using System;

    using MelleRa.Windows.Controls.Gantt;

    using Elvedex.SYRELIN.GanttControl.Interfaces;

    public class ActivityTimeChangedEventArgs : EventArgs
    {
        #region Constructors and Destructors

        public ActivityTimeChangedEventArgs(IPlanActivity activity, ActivityTimeChangeType type, DateTime setTime)
        {
            this.Activity = activity;
            this.Type = type;
            this.UserSpecifiedTime = setTime;
        }

        #endregion

        #region Public Properties

        public IPlanActivity Activity { get; private set; }

        public ActivityTimeChangeType Type { get; private set; }

        public DateTime UserSpecifiedTime { get; private set; }

        #endregion
    }
}

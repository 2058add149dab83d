/*
 * Event payloads raised before an activity's start time or effort changes. The activity is fixed
 * when the payload is built, while the proposed new value has a public setter, so a handler can
 * overwrite it before the raiser reads it back.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class BeforeStartTimeChangingEventArgs : EventArgs
    {
        public IActivity Activity { get; private set; }
        public DateTime NewStartTime { get; set; }

        public BeforeStartTimeChangingEventArgs(IActivity activity, DateTime newStartTime)
        {
            this.Activity = activity;
            this.NewStartTime = newStartTime;
        }
    }

    public class BeforeEffortChangingEventArgs : System.EventArgs
    {
        public IActivity Activity { get; private set; }
        public TimeSpan NewEffort { get; set; }

        public BeforeEffortChangingEventArgs(IActivity activity, TimeSpan newEffort)
        {
            this.Activity = activity;
            this.NewEffort = newEffort;
        }
    }
}

/*
 * Event payloads for activity changes. One carries a start-time adjustment that a handler may
 * overwrite, one is a plain notice naming a single activity, and one reports a new activity
 * inserted under a parent.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class AdjustStartTimeEventArgs : System.EventArgs
    {
        public IActivity Activity { get; private set; }
        /// <summary>
        /// Unlike Activity, this property has a public setter, so a handler can supply a different
        /// start time.
        /// </summary>
        public DateTime StartTime { get; set; }

        public AdjustStartTimeEventArgs(IActivity activity, DateTime startTime)
        {
            this.Activity = activity;
            this.StartTime = startTime;
        }
    }

    
    public class ActivityEventArgs : System.EventArgs
    {
        public IActivity Activity { get; private set; }
        public ActivityEventArgs(IActivity activity)
        {
            this.Activity = activity;
        }
    }
    public class NewActivityAddedEventArgs : System.EventArgs
    {
        public IActivity NewActivity { get; private set; }
        public IActivity Parent { get; private set; }
        /// <summary>
        /// The position among the parent's children at which the new activity was placed, as
        /// reported by whoever raised the event.
        /// </summary>
        public int ChildIndex { get; private set; }

        public NewActivityAddedEventArgs(IActivity newActivity, IActivity parent, int childIndex)
        {
            this.NewActivity = newActivity;
            this.Parent = parent;
            this.ChildIndex = childIndex;
        }
    }
}

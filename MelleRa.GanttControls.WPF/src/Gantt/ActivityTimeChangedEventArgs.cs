/*
 * Event data for an activity time change: the activity, the kind of change, and the time passed in
 * as setTime. All three are set once in the constructor and have private setters.
 */
using System;
using MelleRa.Windows.Controls.Gantt.Model;
namespace MelleRa.Windows.Controls.Gantt
{
	public class ActivityTimeChangedEventArgs : EventArgs
	{
		public IActivity Activity { get; private set; }
		public ActivityTimeChangeType Type { get; private set; }
		public DateTime UserSpecifiedTime { get; private set; }
		public ActivityTimeChangedEventArgs(IActivity activity,ActivityTimeChangeType type,DateTime setTime)
		{
			Activity = activity;
			Type = type;
			UserSpecifiedTime = setTime;
		}
	}
}

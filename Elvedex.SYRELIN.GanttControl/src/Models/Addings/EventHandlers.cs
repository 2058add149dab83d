using System;


namespace Elvedex.SYRELIN.GanttControl.Models.Addings
{
	public delegate void ActivityEventHandler( Object sender, ActivityEventArgs args );

	public delegate void NewActivityAddedEventHandler( Object sender, NewActivityAddedEventArgs args );

	public delegate void AdjustStartTimeForConstraintsEventHandler(Object sender, AdjustStartTimeEventArgs args);

	public delegate void ShouldEnforceDependencyConstraintsHandler(Object sender, EnforceDependencyConstraintsEventArgs args);

	public delegate void ProvideDefaultWbsidHandler(Object sender, ProvideDefaultWbsidEventArgs args);

	/// <summary>
	/// Generic event parameters containg a single planned activity
	/// </summary>
	public class ActivityEventArgs : EventArgs
	{
		/// <summary>
		/// Activity associated with the event
		/// </summary>
		public Interfaces.IPlanActivity Activity
		{
			get;
			private set;
		}
		public ActivityEventArgs(Interfaces.IPlanActivity activity)
		{
			this.Activity = activity;
		}
	}

	/// <summary>
	/// Event parameters class used by NewActivityAdded event
	/// </summary>
	public class NewActivityAddedEventArgs : EventArgs
	{
		/// <summary>
		/// Represents the activity added by the event
		/// </summary>
		public Interfaces.IPlanActivity NewActivity
		{
			get;
			private set;
		}

		/// <summary>
		/// Represents the Parent activity to which the new activity below (if non-null)
		/// </summary>
		public Interfaces.IPlanActivity Parent
		{
			get;
			private set;
		}

		/// <summary>
		/// Represents the index at which the new activity is being added in the parent activity list (-1 if n/a)
		/// </summary>
		public int ChildIndex
		{
			get;
			private set;
		}
		/// <summary>
		/// Parent is null and childIndex is -1 when the activity is not being placed under a
		/// parent.
		/// </summary>
		public NewActivityAddedEventArgs(Interfaces.IPlanActivity newActivity, Interfaces.IPlanActivity parent, int childIndex)
		{	
			this.NewActivity = newActivity;
			this.Parent = parent;
			ChildIndex = childIndex;
		}
	}

	/// <summary>
	/// Event parameters for the AdjustStartTime event
	/// </summary>
	public class AdjustStartTimeEventArgs : EventArgs
	{
		/// <summary>
		/// Activity to which the start time belongs
		/// </summary>
		public Interfaces.IPlanActivity Activity
		{
			get;
		}

		/// <summary>
		/// The start time to which the activity will be adjusted automatically after the event.  To adjust the start time, modified the value of this property within the event.
		/// </summary>
		public DateTime StartTime
		{
			get;
			set;
		}
		/// <summary>
		/// Subscribers change StartTime rather than returning a value; whatever they leave in it is
		/// what gets applied.
		/// </summary>
		public AdjustStartTimeEventArgs(Interfaces.IPlanActivity activity, DateTime startTime)
		{
			this.Activity = activity;
			this.StartTime = startTime;
		}
	}

	/// <summary>
	/// Event parameter for the event BeforeEffortChanging
	/// </summary>
	public class BeforeEffortChangingEventArgs : EventArgs
	{
		public Interfaces.IPlanActivity Activity
		{
			get;
		}

		/// <summary>
		/// Allow the person subscribing for the event to override the new effort that will be applied to the activity
		/// </summary>
		public TimeSpan NewEffort
		{
			get;
			set;
		}
		/// <summary>
		/// The effort left in NewEffort after all handlers have run is the one applied.
		/// </summary>
		public BeforeEffortChangingEventArgs(Interfaces.IPlanActivity activity, TimeSpan newEffort)
		{
			this.Activity = activity;
			this.NewEffort = newEffort;
		}
	}

	/// <summary>
	/// Event parameters for the event BeforeStartTimeChanging
	/// </summary>
	public class BeforeStartTimeChangingEventArgs : EventArgs
	{
		/// <summary>
		/// The Activity whose start time is changing
		/// </summary>
		public Interfaces.IPlanActivity Activity
		{
			get;
		}

		/// <summary>
		/// Set a value for this property within the event to override the modified start time
		/// </summary>
		public DateTime NewStartTime
		{
			get;
			set;
		}
		public BeforeStartTimeChangingEventArgs(Interfaces.IPlanActivity activity, DateTime newStartTime)
		{
			this.Activity = activity;
			this.NewStartTime = newStartTime;
		}
	}

	/// <summary>
	/// Event parameters for the EnforceDependencyConstraints event
	/// </summary>
	public class EnforceDependencyConstraintsEventArgs : EventArgs
	{
		/// <summary>
		/// True to enforce dependency constraints on the activity.  You may optionally set this value in a subscription to the event to override whether the events are enforced.
		/// </summary>
		public bool Enforce
		{
			get;
			set;
		} = true;

		public EnforceDependencyConstraintsEventArgs(Interfaces.IPlanActivity activity)
		{
			this.Activity = activity;
		}


		public Interfaces.IPlanActivity Activity
		{
			get;
		}
	}

	/// <summary>
	/// Event paramters for the ProvideDefaultWBSID event
	/// </summary>
	public class ProvideDefaultWbsidEventArgs : EventArgs
	{
		/// <summary>
		/// Starts as the proposed id; handlers may replace it.
		/// </summary>
		public string NewWbsid
		{
			get;
			set;
		}

		public Interfaces.IPlanActivity Activity
		{
			get;
		}

		private readonly int _childIndex;
		private readonly ActivitiesCollection _collection;

		/// <summary>
		/// A stored index of -1 means "not known at creation". The position is then looked up in
		/// the containing collection at call time.
		/// </summary>
		public int GetActivityChildIndex()
		{
			if (_childIndex == -1)
			{
				return _collection.IndexOf(Activity);
			}
			return _childIndex;
		}

		/// <summary>
		/// Internal: only this assembly raises the event with a containing collection.
		/// </summary>
		internal ProvideDefaultWbsidEventArgs(Interfaces.IPlanActivity activity, string newWbs, int childIndex, ActivitiesCollection containingCollection)
		{
			this.Activity = activity;
			this.NewWbsid = newWbs;
			_collection = containingCollection;
			_childIndex = childIndex;
		}
	}
}

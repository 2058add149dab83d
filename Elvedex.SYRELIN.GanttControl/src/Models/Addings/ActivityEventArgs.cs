using System;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.Models.Addings
{
    /// <summary>
    /// Event arguments that carry a single activity, used by ActivityRemoved.
    /// </summary>
    public delegate void ActivityEventHandler( Object sender, ActivityEventArgs args );

    public class ActivityEventArgs : EventArgs
    {
        public ActivityEventArgs( IPlanActivity activity )
        {
            this.Activity = activity;
        }

        public IPlanActivity Activity { get; private set; }
    }

    /// <summary>
    /// Arguments for NewActivityAdded: the new activity, how it was added, and the activity it was
    /// placed against.
    /// </summary>
    public delegate void NewActivityAddedEventHandler( Object sender, NewActivityAddedEventArgs args );

    public class NewActivityAddedEventArgs : EventArgs
    {
        /// <summary>
        /// context2 is accepted but not stored, so handlers cannot read it.
        /// </summary>
        public NewActivityAddedEventArgs( Object context2, NewActivityAddedMethod method, IPlanActivity newActivity, IPlanActivity oldActivity )
        {
            this.NewActivity = newActivity;
            this.Method = method;
            this.OldActivity = oldActivity;
        }
        
        /// <summary>
        /// The new activity that is added to the gantt model.
        /// </summary>
        public IPlanActivity NewActivity { get; private set; }
        
        /// <summary>
        /// The method by which the new activity is added.
        /// </summary>
        public NewActivityAddedMethod Method { get; private set; }

        /// <summary>
        /// The orginal activity to which the new activity is added
        /// with respect to the method.
        /// </summary>
        public IPlanActivity OldActivity { get; private set; }
    }

    /// <summary>
    /// Where the new activity was placed: plain add, after or before the old activity.
    /// </summary>
    public enum NewActivityAddedMethod
    {
        None,
        AddNew,
        AddNewAfter,
        AddNewBefore
    }
}

/*
 * Undoable edit actions on a Gantt chart's activities and dependencies, each naming itself for
 * display. Each action keeps activity IDs, not activity objects, and looks them up in the model
 * whenever it runs or is undone, so both directions act on whatever the model holds under that ID
 * at that moment. Values to restore are captured in the constructors, which therefore have to run
 * before the activity changes; the start and end time actions can also take those old values as
 * arguments. The start and end time actions raise the control's ActivityTimeChanged notification,
 * and the duration and dependency actions do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Model;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttControlActionManager : MelleRa.Undo.ActionManager  
    {
        /// <summary>
        /// User cannot create instance of this type
        /// </summary>
        internal GanttControlActionManager()
        {

        }
    }

    public class SetStartTimeAction : SetTimeActionBase
    {
        /// <summary>
        /// The old preferred start and old start are taken as given rather than read from the
        /// activity, so undo restores exactly these values.
        /// </summary>
        public SetStartTimeAction(GanttControl gc, IActivity activity, DateTime newStartTime, DateTime oldPrefStartTime, DateTime oldStartTime, bool ignoreFirst)
            : base(gc, activity, newStartTime, oldPrefStartTime, oldStartTime, ignoreFirst)
        {
            this.Name = string.Format("Set StartTime on Task: \"{0}\"", activity.ActivityName);
        }

        /// <summary>
        /// Reads the activity's current preferred start and start time as the values to restore, so
        /// it must be called before either changes.
        /// </summary>
        public SetStartTimeAction(GanttControl gc, IActivity activity, DateTime newStartTime, bool ignoreFirst)
            : this(gc, activity, newStartTime, activity.PreferredStartTime, activity.StartTime, ignoreFirst)
        {
            
        }

        /// <summary>
        /// Both the preferred start and the actual start get the new time, and listeners receive
        /// the new value.
        /// </summary>
        protected override void OnExecuteCore()
        {
            IActivity act = GetActivity();
            act.PreferredStartTime = NewTime;
            act.StartTime = NewTime;
            GC.RaiseActivityTimeChanged(act, ActivityTimeChangeType.StartTimeChanged, NewTime);
        }

        /// <summary>
        /// Undo restores the two start values separately, since they may have differed before the
        /// edit; the event carries the restored start.
        /// </summary>
        protected override void UnExecuteCore()
        {
            IActivity act = GetActivity();
            act.PreferredStartTime = OldPrefTime;
            act.StartTime = OldTime;
            GC.RaiseActivityTimeChanged(act, ActivityTimeChangeType.StartTimeChanged, OldTime);
        }
    }

    public class SetEndTimeAction : SetTimeActionBase
    {
        public SetEndTimeAction(GanttControl gc, IActivity activity, DateTime newEndTime, DateTime oldPrefStartTime, DateTime oldEndTime, bool ignoreFirst)
            : base(gc, activity, newEndTime, oldPrefStartTime, oldEndTime, ignoreFirst)
        {
            this.Name = string.Format("Set EndTime on Task: \"{0}\"", activity.ActivityName);
        }

        /// <summary>
        /// Captures the activity's current preferred start and end time for undo; the new end time
        /// is the third argument.
        /// </summary>
        public SetEndTimeAction(GanttControl gc, IActivity activity, DateTime newStartTime, bool ignoreFirst)
            : this(gc, activity, newStartTime, activity.PreferredStartTime, activity.EndTime, ignoreFirst)
        {
            
        }

        protected override void OnExecuteCore()
        {
            IActivity act = GetActivity();
            // PreferredStartTime keeps the preferred start given at construction, and undo restores
            // that same value.
            act.PreferredStartTime = OldPrefTime;
            act.EndTime = NewTime;
            GC.RaiseActivityTimeChanged(act, ActivityTimeChangeType.DurationResized, NewTime);
        }

        /// <summary>
        /// Undo puts back the old end time and reports it as a DurationResized change, the same
        /// kind that execution raises.
        /// </summary>
        protected override void UnExecuteCore()
        {
            IActivity act = GetActivity();
            act.PreferredStartTime = OldPrefTime;
            act.EndTime = OldTime;
            GC.RaiseActivityTimeChanged(act, ActivityTimeChangeType.DurationResized, OldTime);
        }
    }

    public abstract class SetTimeActionBase : IgnoreFirstAbstractAction
    {
        /// <summary>
        /// Only the activity's ID is kept; GetActivity resolves it through the control's model each
        /// time execution or undo runs.
        /// </summary>
        public SetTimeActionBase(GanttControl gc, IActivity activity, DateTime newTime, DateTime oldPrefStartTime, DateTime oldTime, bool ignoreFirst)  : base (ignoreFirst)
        {
            this.GC = gc;
            this.ActivityID = activity.ID;
            this.NewTime = newTime;
            this.OldPrefTime = oldPrefStartTime;
            this.OldTime = oldTime;
        }

        protected IActivity GetActivity()
        {
            return this.GC.Model[this.ActivityID];
        }

        protected int ActivityID { get; private set; }
        protected DateTime NewTime { get; private set; }
        protected GanttControl GC { get; private set; }
        protected DateTime OldTime { get; private set; }
        protected DateTime OldPrefTime { get; private set; }
    }

    public class SetDurationByStartAction : MelleRa.Undo.AbstractAction
    {
        //fields
        private readonly GanttControl _gc;
        private readonly TimeSpan _oldDuration;
        private readonly TimeSpan _newDuration;
        private readonly DateTime _oldStart;
        private readonly DateTime _newStart;

        //c-tor
        public SetDurationByStartAction(GanttControl gc, IActivity activity, TimeSpan newDuration, DateTime newStart)
        {
            ActivityID = activity.ID;
            _gc = gc;
            _oldDuration = activity.Duration;
            _newDuration = newDuration;

            _oldStart = activity.StartTime;
            _newStart = newStart;

            this.Name = string.Format("Set Duration by Start on Task: \"{0}\"", activity.ActivityName);
        }

        #region Protected methods

        /// <summary>
        /// The preferred start is set together with the start, so both hold the new value, and the
        /// duration is set after them.
        /// </summary>
        protected override void ExecuteCore()
        {
            IActivity act = GetActivity();
            act.PreferredStartTime = _newStart;
            act.StartTime = _newStart;
            act.Duration = _newDuration;
        }

        protected override void UnExecuteCore()
        {
            throw new NotImplementedException("Операция отмены SetDurationByStartAction не реализована");
        }

        protected IActivity GetActivity()
        {
            return _gc.Model[ActivityID];
        }

        protected int ActivityID { get; private set; }
        #endregion
    }

    public class SetDurationAction : MelleRa.Undo.AbstractAction
    {
        private TimeSpan _oldDuration;
        private TimeSpan _newDuration;
        private GanttControl _gc;

        /// <summary>
        /// The old duration is read here, so the action has to be built before the activity's
        /// duration is changed.
        /// </summary>
        public SetDurationAction(GanttControl gc, IActivity activity, TimeSpan newDuration)
        {
            _gc = gc;
            ActivityID = activity.ID;
            _oldDuration = activity.Duration;
            _newDuration = newDuration;

            this.Name = string.Format("Set Duration on Task: \"{0}\"", activity.ActivityName);
        }

        #region Methods

        protected override void ExecuteCore()
        {
            GetActivity().Duration = _newDuration;
        }

        protected override void UnExecuteCore()
        {
            GetActivity().Duration = _oldDuration;
        }

        protected IActivity GetActivity()
        {
            return _gc.Model[ActivityID];
        }

        protected int ActivityID { get; private set; }
        #endregion
    }

    public class CreateNewDependencyAction : IgnoreFirstAbstractAction
    {
        private IGanttModel _model;
        private int _fromActID;
        private int _toActID;

        public CreateNewDependencyAction(IGanttModel model, IActivity from, IActivity to, bool ignoreFirst)
            : base(ignoreFirst)
        {
            _model = model;
            _fromActID = from.ID;
            _toActID = to.ID;

            this.Name = string.Format("Create new Dependency from: \"{0}\" to: \"{1}\"", from.ActivityName, to.ActivityName);
        }


        /// <summary>
        /// Uses the two-argument CreateNewDependency, so the link gets whatever type and lag that
        /// overload gives it.
        /// </summary>
        protected override void OnExecuteCore()
        {
            _model.CreateNewDependency(_model[_fromActID], _model[_toActID]);
        }

        protected override void UnExecuteCore()
        {
            DeleteDependency(_model, _fromActID, _toActID);
        }

        /// <summary>
        /// Searches the predecessors of the "to" activity for a link whose source has fromID and
        /// removes the first match only. If there is no such link nothing changes; if two links
        /// join the same pair, one of them remains.
        /// </summary>
        public static void DeleteDependency(IGanttModel model, int fromID, int toID)
        {
            var toActivity = model[toID];
            var dependencies = model.Dependencies.GetPredecessors(toActivity);
            foreach (var dep in dependencies)
            {
                if (dep.FromActivity.ID == fromID)
                {
                    model.Dependencies.Remove(dep);
                    break;
                }
            }
        }
    }

    public class DeleteDependencyAction : IgnoreFirstAbstractAction
    {
        private IGanttModel _model;
        private int _fromActID;
        private int _toActID;
        private TimeSpan _lag;
        private DependencyType _type;

        /// <summary>
        /// The IDs, type and lag are copied out of the dependency, so undo can rebuild an equal
        /// link after the original object has been removed.
        /// </summary>
        public DeleteDependencyAction(IGanttModel model, IActivityDependency dep, bool ignoreFirst)
            : base(ignoreFirst)
        {
            _model = model;
            _fromActID = dep.FromActivity.ID;
            _toActID = dep.ToActivity.ID;
            _lag = dep.Lag;
            _type = dep.Type;
        }

        protected override void OnExecuteCore()
        {
            CreateNewDependencyAction.DeleteDependency(_model, _fromActID, _toActID);
        }

        protected override void UnExecuteCore()
        {
            // Unlike CreateNewDependencyAction, this recreation passes the saved type and lag, so
            // undo restores the link as it was.
            _model.CreateNewDependency(_model[_fromActID], _model[_toActID], _type, _lag);
        }
    }
}

/*
 * Keeps a two-way lookup between child activities and their integer Id on top of the base
 * activities collection. The lookup is updated whenever a child's change of the "Id" property
 * reaches OnChildPropertyChanged, and the child's entries are dropped when it is unsubscribed.
 * Children of type DataBoundPlanActivity also have their resource-string conversion event relayed
 * through this collection's own internal event. Those children are asked to raise IndentLevel when
 * subscribed and whenever IndentLevel is set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.Models
{
    public class DataBoundActivitiesCollection : ActivitiesCollection
    {
        /// <summary>
        /// Forward and reverse maps are kept in step, so each Id key here has its activity mapped
        /// back to the same Id in _idByActivity.
        /// </summary>
        private readonly Dictionary<int, IPlanActivity> _activityById = new Dictionary<int, IPlanActivity>();
        private readonly Dictionary<IPlanActivity, int> _idByActivity = new Dictionary<IPlanActivity, int>();

        public DataBoundActivitiesCollection(IPlanActivity parent, IPlanGanttModel model) : base(parent, model)
        {
        }

        protected override void OnChildPropertyChanged(IPlanActivity child, PropertyChangedEventArgs e)
        {
            base.OnChildPropertyChanged(child, e);

            // Only Id changes touch the maps; other properties stop after the base handler.
            if (e.PropertyName != "Id")
            {
                return;
            }

            // The child's old number is removed first, so a task moving from Id 3 to 7 is no
            // longer found under 3.
            if (_idByActivity.ContainsKey(child))
            {
                var id = _idByActivity[child];
                _activityById.Remove(id);
                _idByActivity.Remove(child);
            }

            // Indexer assignment overwrites any other task already holding this number; that
            // task's reverse entry is dropped first.
            IPlanActivity previous;
            if (_activityById.TryGetValue(child.Id, out previous))
            {
                _idByActivity.Remove(previous);
            }

            _activityById[child.Id] = child;
            _idByActivity[child] = child.Id;
        }

        protected override void SubscribeToChildEvents(IPlanActivity activity)
        {
            // Only DataBoundPlanActivity children are wired up; others return before the base
            // subscription runs.
            var dataBoundActivity = activity as DataBoundPlanActivity;
            if (dataBoundActivity == null)
            {
                return;
            }

            dataBoundActivity.ConvertResourceListFromResourceString += dbActivity_ConvertResourceListFromResourceString;
            dataBoundActivity.OnAttributeChanged("IndentLevel");

            base.SubscribeToChildEvents(activity);
        }

        void dbActivity_ConvertResourceListFromResourceString(object source, MelleRa.Windows.Controls.Gantt.Model.ConvertResourceListFromResourceStringEventArgs args)
        {
            OnConvertResourceListFromResourceString(args);
        }

        protected override void UnsubscribeToChildEvents(IPlanActivity activity)
        {
            // Map entries are removed before the type check, so any child leaves the lookup
            // whatever its type.
            int removedId;
            if (_idByActivity.TryGetValue(activity, out removedId))
            {
                _activityById.Remove(removedId);
                _idByActivity.Remove(activity);
            }

            var dataBoundActivity = activity as DataBoundPlanActivity;
            if (dataBoundActivity == null)
            {
                return;
            }

            dataBoundActivity.ConvertResourceListFromResourceString -= dbActivity_ConvertResourceListFromResourceString;

            base.UnsubscribeToChildEvents(activity);
        }

        internal void OnConvertResourceListFromResourceString(MelleRa.Windows.Controls.Gantt.Model.ConvertResourceListFromResourceStringEventArgs args)
        {
            // With no subscriber attached, the arguments are left untouched.
            ConvertResourceListFromResourceString?.Invoke(this, args);
        }

        internal event MelleRa.Windows.Controls.Gantt.Model.ConvertResourceListFromResourceStringHandler ConvertResourceListFromResourceString;

        protected internal int IndentLevel
        {
            // Reads the parent's level, or 1 with no parent; the setter stores nothing and only
            // raises notifications.
            get { return _parent?.IndentLevel ?? 1; }
            set
            {
                OnPropertyChanged(new PropertyChangedEventArgs("IndentLevel"));

                // Every child is cast to DataBoundPlanActivity; a child of another type throws
                // InvalidCastException here.
                foreach (IPlanActivity activity in this)
                {
                    ((DataBoundPlanActivity)activity).OnAttributeChanged("IndentLevel");
                }
            }
        }

        /// <summary>
        /// returns the activity with the provided id if it exists, null if it DOESN'T exist
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public IPlanActivity GetActivityById(int id)
        {
            return _activityById.ContainsKey(id) ? _activityById[id] : null;
        }

        public int GetIdByActivity(IPlanActivity child)
        {
            // Gives -1 for an activity whose Id has never changed while in this collection, since
            // only Id changes add entries.
            return _idByActivity.ContainsKey(child) ? _idByActivity[child] : -1;
        }
    }
}

/*
 * Keeps, for each resource, a live list of the activities assigned to it. The lists are filled
 * from the model's activities at construction and then kept current through the model's add and
 * remove events and each activity's PropertyChanged. An addition indexes one activity by its
 * assignments, while a removal walks the activity and all its descendants. An "Assignments" change
 * is handled as a removal followed by a re-add, so the lists follow the activity's current
 * assignments.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using MelleRa.Windows.Controls.Gantt.Model;

using Elvedex.SYRELIN.GanttControl.Interfaces;


namespace Elvedex.SYRELIN.GanttControl.Models.Addings
{

    /// <summary>
    /// Object helps track the activities related to each resource dynamically according to resource assignment changes
    /// </summary>
    public class ResourceAssignmentTracker
    {
        private IPlanGanttModel Model { get; set; }
        /// <summary>
        /// Lists are created lazily and never replaced, so a caller holding one sees later changes
        /// through its collection notifications.
        /// </summary>
        private readonly Dictionary<IGanttResource, ObservableCollection<IPlanActivity>> _activitiesByResources =
            new Dictionary<IGanttResource, ObservableCollection<IPlanActivity>>();
        public ResourceAssignmentTracker(IPlanGanttModel model)
        {
            Model = model;
            // Events are hooked before the existing activities are indexed; only activities in
            // AllActivities now are indexed here, and later ones arrive through NewActivityAdded.
            model.NewActivityAdded += _model_NewActivityAdded;
            model.ActivityRemoved += _model_ActivityRemoved;
            foreach (IPlanActivity act in model.AllActivities)
            {
                OnActivityAdded(act);
            }
        }

		private void _model_ActivityRemoved(object sender, ActivityEventArgs args)
        {
            ProcessActivityRemovedRecursively(args.Activity);
        }

        private void _model_NewActivityAdded(object sender, NewActivityAddedEventArgs args)
        {
            OnActivityAdded(args.NewActivity);
        }

        /// <summary>
        /// Returns a collection of the activities associated with the given IGanttResource
        /// </summary>
        /// <param name="resource"></param>
        /// <returns></returns>
        public ObservableCollection<IPlanActivity> GetResourceActivityList(IGanttResource resource)
        {
            if (!_activitiesByResources.ContainsKey(resource))
            {
                _activitiesByResources[resource] = new ObservableCollection<IPlanActivity>();
            }
            return _activitiesByResources[resource];
        }

        #region PrivateMethods

        private void OnActivityAdded(IPlanActivity activity)
        {
            // Removing the handler first keeps it attached once, since this method runs again for
            // the same activity on every Assignments change.
            activity.PropertyChanged -= activity_PropertyChanged;
            activity.PropertyChanged += activity_PropertyChanged;
            // One entry is added per assignment, so an activity with two assignments to the same
            // resource appears twice in that resource's list.
            foreach (ResourceAssignment assignment in activity.Assignments)
            {
                GetResourceActivityList(assignment.Resource).Add(activity);
            }
        }


        void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Assignments")
            {
                OnActivityRemoved(sender as IPlanActivity);
                OnActivityAdded(sender as IPlanActivity);
            }
        }

        private void ProcessActivityRemovedRecursively(IPlanActivity activity)
        {
            OnActivityRemoved(activity);
            foreach (IPlanActivity child in activity.ChildActivities)
            {
                ProcessActivityRemovedRecursively(child);
            }
        }

        private void OnActivityRemoved(IPlanActivity activity)
        {
            // Only resources listed in Model.GanttResources are searched, and each call to
            // GetResourceActivityList also creates an empty list for any of them not yet tracked.
            foreach (IGanttResource res in Model.GanttResources)
            {
                if (GetResourceActivityList(res).Contains(activity))
                {
                    GetResourceActivityList(res).Remove(activity);
                }
            }
        }
        #endregion
    }
}

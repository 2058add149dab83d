/*
 * Maintains, for each resource, an observable list of the activities assigned to it, kept current
 * by listening to the model. On construction it indexes every activity the model already holds.
 * After that, added activities are indexed, and removed ones are dropped along with all their
 * descendants. An "Assignments" change on an activity re-indexes only that activity: it is removed
 * from every list and then added back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class ResourceAssignmentTracker
    {
        IGanttModel Model { get; set; }

        Dictionary<IGanttResource, ObservableCollection<IActivity>> activitiesByResources
                                                                        = new Dictionary<IGanttResource, ObservableCollection<IActivity>>();
        public ResourceAssignmentTracker(IGanttModel model)
        {
            this.Model = model;
            model.NewActivityAdded += model_NewActivityAdded;
            model.ActivityRemoved += model_ActivityRemoved;

            foreach (IActivity activity in model.AllActivities)
            {
                this.OnActivityAdded(activity);
            }
        }

        void model_ActivityRemoved(object sender, ActivityEventArgs args)
        {
            ProcessActivityRemovedRecursively(args.Activity);
        }

        void model_NewActivityAdded(object sender, NewActivityAddedEventArgs args)
        {
            OnActivityAdded(args.NewActivity);
        }

        /// <summary>
        /// Lists are created on first request and then kept. Callers therefore get the same
        /// instance every time, and can bind to a list before any activity is assigned to that
        /// resource.
        /// </summary>
        public ObservableCollection<IActivity> GetResourceActivityList(IGanttResource resource)
        {
            if (!activitiesByResources.ContainsKey(resource))
                activitiesByResources[resource] = new ObservableCollection<IActivity>();
            
            return activitiesByResources[resource];
        }

        private void OnActivityAdded(IActivity activity)
        {
            // This pairs with the unsubscribe in OnActivityRemoved, so re-indexing an activity
            // does not stack handlers.
            activity.PropertyChanged+=activity_PropertyChanged;
 	    
            foreach (ResourceAssignment ra in activity.Assignments)
            {
                // An activity that is assigned the same resource twice appears twice in that
                // resource's list.
                this.GetResourceActivityList(ra.Resource).Add(activity);
            }
        }

        void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Assignments")
            {
                // Removal runs before re-adding, so the activity leaves the lists of resources it
                // no longer uses.
                OnActivityRemoved(sender as IActivity);
                OnActivityAdded(sender as IActivity);
            }
        }

        void ProcessActivityRemovedRecursively(IActivity activity)
        {
            OnActivityRemoved(activity);

            foreach (IActivity item in activity.ChildActivities)
            {
                ProcessActivityRemovedRecursively(item);
            }
        }

        private void OnActivityRemoved(IActivity activity)
        {
            activity.PropertyChanged -= activity_PropertyChanged;

            // Removal scans every model resource rather than the activity's assignments, because
            // after an "Assignments" change those no longer name the old resources.
            foreach (IGanttResource resource in this.Model.GanttResources)
            {
                if (this.GetResourceActivityList(resource).Contains(activity))
                    this.GetResourceActivityList(resource).Remove(activity);
            }
        }
    }
}

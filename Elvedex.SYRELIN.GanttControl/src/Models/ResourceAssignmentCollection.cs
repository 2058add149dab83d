using MelleRa.Windows.Controls.Gantt.Model;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Elvedex.SYRELIN.GanttControl.Models
{
    /// <summary>
    /// A collection of resource assignments. Has useful overridden methods and properties.
    /// </summary>
    public class ResourceAssignmentCollection : ObservableCollection<ResourceAssignment>
    {
        /// <summary>
        /// Retrieves the direct parent of these resource assignments.
        /// </summary>
        public IPlanActivity ParentActivity { get; }

        /// <summary>
        /// Create a new resource assignment collection for the given containing plan activity objec.
        /// </summary>
        /// <param name="containingActivity">The PlanActivity containing those resource assignments.</param>
        public ResourceAssignmentCollection(IPlanActivity containingActivity)
        {
            ParentActivity = containingActivity;
        }

        /// <summary>
        /// Get or set all the resource assignments formatted as text.
        /// </summary>
        public String AsText
        {
            get
            {
                if (Count == 0)
                {
                    return String.Empty; //no sense calling back for empty assignments.
                }
                // The second argument marks the direction: true asks the handler to build
                // ResourceText from the filled Assignments list.
                var ea = new ConvertResourceListFromResourceStringEventArgs(string.Empty, true);
                foreach (var assgn in this)
                {
                    ea.Assignments.Add(assgn);
                }
                // The conversion itself is delegated to the parent activity, so ParentActivity
                // must be set before this getter runs on a non-empty collection.
                ParentActivity.OnConvertResourceListFromResourceString(ea);
                return ea.ResourceText;
            }
            set
            {
                // Setting the text always replaces the contents, so an empty or null value leaves
                // the collection empty.
                Clear();
                if (string.IsNullOrEmpty(value)) { return; }
                // Passing false asks the handler to parse the given text and fill Assignments,
                // which are then added one by one.
                var ea = new ConvertResourceListFromResourceStringEventArgs(value, false);
                ParentActivity.OnConvertResourceListFromResourceString(ea);
                foreach (var assgn in ea.Assignments)
                {
                    Add(assgn);
                }
            }
        }

        /// <summary>
        /// Returns true if the collection of resource assignments contains an instance for the given resource.
        /// </summary>
        /// <param name="resource">The resource object to check for.</param>
        /// <returns>True if this collection contains a resource assignment for the given resource.</returns>
        public bool ContainsResource(IGanttResource resource)
        {
            return GetAssignmentForResource(resource) != null;
        }

        /// <summary>
        /// Return an actual ResourceAssignment instance for the given resource if it exists in this collection,
        /// otherwise null.
        /// </summary>
        /// <param name="resource">An IGanttResource object to test for in this collection.</param>
        /// <returns>A ResourceAssignment instance containing this resource, or null.</returns>
        public ResourceAssignment GetAssignmentForResource(IGanttResource resource)
        {
            // Matching is by reference equality on the resource, so an equal but distinct resource
            // object is not found; the first match wins if duplicates exist.
            return this.FirstOrDefault(assgn => assgn.Resource == resource);
        }

        /// <summary>
        /// Responds to collection changed event, will check and add internal events.
        /// </summary>
        /// <param name="e">The event arugments for the collection changed event.</param>
        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ResourceAssignment assn in e.NewItems)
                {
                    // prevent two sets of events.
                    assn.Resource.PropertyChanged -= Resource_PropertyChanged;
                    // Removing before adding keeps a resource that appears in several assignments,
                    // or is re-added, from raising the notification more than once per change.
                    assn.Resource.PropertyChanged += Resource_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (var assn in e.OldItems)
                {
                    ((ResourceAssignment)assn).Resource.PropertyChanged -= Resource_PropertyChanged;
                }
            }
            // Handlers are wired before the base raises CollectionChanged, so listeners see
            // resources already hooked.
            base.OnCollectionChanged(e);
        }

        #region Events for Collection

        private void Resource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on any assigned resource is reported as a single "ResourceInfo"
            // change on this collection.
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("ResourceInfo"));
        }

        /// <summary>
        /// Clears all items in the collection and responds appropriately.
        /// </summary>
        protected override void ClearItems()
        {
            // Skipping the base call on an empty list avoids raising a reset notification when
            // nothing changed.
            if (Count != 0)
            {
                foreach (var assn in this)
                {
                    assn.Resource.PropertyChanged -= Resource_PropertyChanged;
                }
                base.ClearItems(); //clearing empty lists is wasteful.
            }
        }

        #endregion Events for Collection


    }
}

/*
 * Holds one activity's resource assignments and relays any property change on an assigned resource
 * as a single "ResourceInfo" change on the list. Conversion to and from text is not done here.
 * AsText hands event arguments to the owning activity's OnConvertResourceListFromResourceString,
 * and reads back either the text or the assignment list. Resource lookups compare objects by
 * reference.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class ResourceAssignmentCollection : ObservableCollection<ResourceAssignment>
    {
        public IActivity ParentActivity { get; private set; }

        public ResourceAssignmentCollection(IActivity containingActivity)
        {
            ParentActivity = containingActivity;
        }

        public string AsText
        {
            get
            {
                // An empty list returns an empty string at once, without asking the activity.
                if(this.Count == 0)
                    return string.Empty;

                ConvertResourceListFromResourceStringEventArgs args;
                // The getter passes true and the setter passes false. Here the current assignments
                // are loaded into the arguments, and ResourceText is read back after the activity
                // has handled them.
                args = new ConvertResourceListFromResourceStringEventArgs(string.Empty, true);
                foreach (ResourceAssignment item in this)
                {
                    args.Assignments.Add(item);
                }
                ParentActivity.OnConvertResourceListFromResourceString(args);
                return args.ResourceText;
            }
            set
            {
                // Setting replaces the whole list. The list is cleared first, so a null or empty
                // string leaves no assignments.
                this.Clear();

                if(!string.IsNullOrEmpty(value))
                {
                    ConvertResourceListFromResourceStringEventArgs args;
                    args = new ConvertResourceListFromResourceStringEventArgs(value, false);
                    ParentActivity.OnConvertResourceListFromResourceString(args);
                    // Each parsed assignment is added one at a time, and each addition subscribes
                    // to its resource through OnCollectionChanged.
                    foreach (ResourceAssignment item in args.Assignments)
                    {
                        this.Add(item);
                    }
                }
            }
        }

        public bool ContainsResource(IGanttResource resource)
        {
            if (GetAssignmentForResource(resource) != null)
                return true;
            else
                return false;
        }

        public ResourceAssignment GetAssignmentForResource(IGanttResource resource)
        {
            foreach (ResourceAssignment item in this)
            {
                // Matching is by reference only, so a different resource object with the same ID
                // does not match. The first matching assignment is returned, or null when there is
                // none.
                if (object.ReferenceEquals(item.Resource, resource))
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Subscribes to each added resource and unsubscribes from each removed one so edits to a
        /// resource raise "ResourceInfo" on this list. A Reset notice carries no old items, so
        /// clearing unsubscribes in ClearItems instead.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ResourceAssignment item in e.NewItems)
                {
                    item.Resource.PropertyChanged += Resource_PropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (ResourceAssignment item in e.OldItems)
                {
                    item.Resource.PropertyChanged -= Resource_PropertyChanged;
                }
            }
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Every property change on any assigned resource becomes one "ResourceInfo" notice, so
        /// bindings on the list refresh without knowing which resource changed.
        /// </summary>
        private void Resource_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("ResourceInfo"));
        }

        protected override void ClearItems()
        {
            // An empty list returns early, so no Reset notice is raised.
            if (this.Count == 0)
            {
                return;
            }

            foreach (ResourceAssignment item in this)
            {
                item.Resource.PropertyChanged -= Resource_PropertyChanged;
            }
            base.ClearItems();
        }
    }
}

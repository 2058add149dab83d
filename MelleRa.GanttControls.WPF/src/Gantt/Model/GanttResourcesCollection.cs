/*
 * Keeps an observable list of Gantt resources together with two lookup tables, one keyed by
 * resource ID and one by resource name, so callers can find a resource without scanning the list.
 * Additions and removals update both tables in OnCollectionChanged, and replacement goes through
 * SetItem. A full clear goes through ClearItems, because the reset notice it raises carries no
 * item lists. A resource that leaves the list through removal, replacement or clearing is
 * disposed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class GanttResourcesCollection : ObservableCollection<IGanttResource>
    {
        Dictionary<string, IGanttResource> _resByID;
        Dictionary<string, IGanttResource> _resByName;

        public GanttResourcesCollection()
        {
            _resByID = new Dictionary<string, IGanttResource>();
            _resByName = new Dictionary<string,IGanttResource>();
        }

        /// <summary>
        /// base.ClearItems raises a Reset notice whose OldItems is null, so OnCollectionChanged
        /// does nothing here. This override must therefore dispose every resource and empty both
        /// tables itself.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (var res in this)
            {
                res.Dispose();
            }

            base.ClearItems();
            _resByID.Clear();
            _resByName.Clear();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // A Move notice also lists the moved item in OldItems, although the item stays in the
            // list. It is skipped so that the item is neither unindexed nor disposed.
            if(e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move)
            {
                foreach (IGanttResource res in e.OldItems)
                {
                    _resByID.Remove(res.ResourceID);

                    // Resources with a null or empty name are never put in the name table, so they
                    // are skipped here as well.
                    if(!string.IsNullOrEmpty(res.ResourceName))
                    {
                        _resByName.Remove(res.ResourceName);
                    }
                    
                    res.Dispose();
                }
            }
            if(e.NewItems != null)
            {
                foreach (IGanttResource res in e.NewItems)
                {
                    // The indexer assignment is used instead of Add, so a duplicate ID replaces
                    // the earlier entry rather than throwing. The same applies to names: of two
                    // resources with the same name, the one added later holds the name entry.
                    _resByID[res.ResourceID] = res;

                    if (!string.IsNullOrEmpty(res.ResourceName))
                    {
                        _resByName[res.ResourceName] = res;
                    }
                }
            }
            
            base.OnCollectionChanged(e);
        }

        protected override void SetItem(int index, IGanttResource item)
        {
            _resByID.Remove(this[index].ResourceID);

            if (!string.IsNullOrEmpty(this[index].ResourceName))
            {
                _resByName.Remove(this[index].ResourceName);
            }

            this[index].Dispose();

            base.SetItem(index, item);

            _resByID[this[index].ResourceID] = this[index];

            if (!string.IsNullOrEmpty(this[index].ResourceName))
            {
                _resByName[this[index].ResourceName] = this[index];
            }
        }
        
        /// <summary>
        /// Looks up a resource by ID through the table and returns null when the ID is unknown.
        /// </summary>
        public IGanttResource this[string id]
        {
            get
            {
                if (_resByID.ContainsKey(id))
                    return _resByID[id];
                else
                    return null;
            }
        }

        public IGanttResource GetResourceByName(string name)
        {
            if (_resByName.ContainsKey(name))
                return _resByName[name];
            else
                return null;
        }
    }
}

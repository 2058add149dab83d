/*
 * Keeps lookup dictionaries by resource ID and by name in step with the observable collection,
 * updating them in OnCollectionChanged before the base raises the event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    public class ResourceList : ObservableCollection<ProjectResource>
    {
        /// <summary>
        /// Keys are taken from ID and ResourceName when an item is added, so a resource renamed
        /// afterwards is still found only under its old key.
        /// </summary>
        private Dictionary<int, ProjectResource> _resourcesByID = new Dictionary<int, ProjectResource>();
        private Dictionary<string, ProjectResource> _resourcesByName = new Dictionary<string, ProjectResource>();

        /// <summary>
        /// Both lookups return null for an unknown key.
        /// </summary>
        public ProjectResource GetResourceByID(int id)
        {
            return _resourcesByID.ContainsKey(id) ? _resourcesByID[id] : null;
        }

        public ProjectResource GetResourceByName(string name)
        {
            return _resourcesByName.ContainsKey(name) ? _resourcesByName[name] : null;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // With duplicate IDs or names, the later resource overwrites the entry;
                    // removing either one then removes the key, even though the other remains in
                    // the list.
                    foreach (var newRes in e.NewItems)
                    {
                        var res = (ProjectResource)newRes;
                        _resourcesByID[res.ID] = res;
                        // A resource whose ResourceName is null makes this throw
                        // ArgumentNullException.
                        _resourcesByName[res.ResourceName] = res;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldRes in e.OldItems)
                    {
                        var res = (ProjectResource)oldRes;
                        _resourcesByID.Remove(res.ID);
                        _resourcesByName.Remove(res.ResourceName);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (var oldRes in e.OldItems)
                    {
                        var res = (ProjectResource)oldRes;
                        _resourcesByID.Remove(res.ID);
                        _resourcesByName.Remove(res.ResourceName);
                    }
                    foreach (var newRes in e.NewItems)
                    {
                        var res = (ProjectResource)newRes;
                        _resourcesByID[res.ID] = res;
                        _resourcesByName[res.ResourceName] = res;
                    }
                    break;
                // Reset, which Clear raises, rebuilds both dictionaries from the current contents,
                // leaving them empty after a Clear.
                case NotifyCollectionChangedAction.Reset:
                    _resourcesByID.Clear();
                    _resourcesByName.Clear();
                    foreach (var res in this)
                    {
                        _resourcesByID[res.ID] = res;
                        _resourcesByName[res.ResourceName] = res;
                    }
                    break;
            }
            // The dictionaries are updated before handlers run, so a CollectionChanged handler can
            // already look up the item just added.
            base.OnCollectionChanged(e);
        }

    }
}

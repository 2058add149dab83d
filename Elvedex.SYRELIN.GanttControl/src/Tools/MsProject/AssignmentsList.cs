/*
 * Keeps a list of assignments plus two lookup tables, one keyed by task UID and one by resource
 * UID, so either side can find its assignments without scanning the list. The tables are updated
 * in OnCollectionChanged before base raises the event, so handlers already see the new entries.
 * Lookups hand out fresh arrays built with ToArray.
 */
using  System.Collections.Generic;
using  System.Collections.ObjectModel;
using  System.Collections.Specialized;

namespace  Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    public class  AssignmentsList : ObservableCollection<ProjectAssignment>
    {
        private Dictionary<int, List<ProjectAssignment>> _assignmentsByTaskID = new Dictionary<int, List<ProjectAssignment>>();
        private Dictionary<int, List<ProjectAssignment>> _assignmentsByResID = new Dictionary<int, List<ProjectAssignment>>();

        public ProjectAssignment[] GetAssignmentByTaskID(int id)
        {
            // An unknown ID yields an empty array rather than null, so callers can loop over the
            // result directly.
            if (!_assignmentsByTaskID.ContainsKey(id))
            {
                return new ProjectAssignment[0];
            }
            
            return _assignmentsByTaskID[id].ToArray();
        }

        
        public ProjectAssignment[] GetAssignmentByResourceID(int id)
        {
            if (!_assignmentsByResID.ContainsKey(id))
            {
                return new ProjectAssignment[0];
            }

            return _assignmentsByResID[id].ToArray();
        }

        
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectAssignment pAssgn in e.NewItems)
                {
                    if (!_assignmentsByTaskID.ContainsKey(pAssgn.TaskUID))
                    {
                        _assignmentsByTaskID[pAssgn.TaskUID] = new List<ProjectAssignment>();
                    }

                    if (!_assignmentsByResID.ContainsKey(pAssgn.ResourceUID))
                    {
                        _assignmentsByResID[pAssgn.ResourceUID] = new List<ProjectAssignment>();
                    }

                    _assignmentsByTaskID[pAssgn.TaskUID].Add(pAssgn);
                    _assignmentsByResID[pAssgn.ResourceUID].Add(pAssgn);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Each removed item was indexed when it was added, so both keys exist here.
                // List.Remove drops only the first matching entry, and an emptied list stays under
                // its key.
                foreach (ProjectAssignment pAssgn in e.OldItems)
                {
                    _assignmentsByTaskID[pAssgn.TaskUID].Remove(pAssgn);
                    _assignmentsByResID[pAssgn.ResourceUID].Remove(pAssgn);
                }
            }

            base.OnCollectionChanged(e);
        }
    }
}

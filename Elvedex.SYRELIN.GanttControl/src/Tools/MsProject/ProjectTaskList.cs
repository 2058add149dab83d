/*
 * Keeps project tasks in display order, indexes them by ID and reacts to their events. When tasks
 * are added, the list subscribes to their property and sort-order events. Date or effort changes
 * mark the top task dirty, and effort or resource changes on initialized tasks ask the project to
 * update or validate assignments. A sort-order change moves the task to the list position the
 * project maps that order to. TopProjectTask recomputes its own start and end from all tasks
 * lazily, the next time either date is read while dirty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Xml.Linq;
using Elvedex.SYRELIN.Common;

namespace Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    /// <summary>
    /// Raised when a task's sort order changes, with its new value.
    /// </summary>
    public delegate void SortOrderChangedEventHandler(object sender, SortOrderChangedEventArgs args);

    public class SortOrderChangedEventArgs : EventArgs
    {
        public SortOrderChangedEventArgs(int newOrder)
        {
            NewSortOrder = newOrder;
        }

        
        public int NewSortOrder { get; }
    }

    public class ProjectTaskList : ObservableCollection<ProjectTask>
    {
        private readonly Project _project;
        private readonly Dictionary<int, ProjectTask> _tasksByID = new Dictionary<int, ProjectTask>();
        internal ProjectTaskList(Project project)
        {
            _project = project;
        }

        public ProjectTask GetTaskByID(int id)
        {
            // Uses the dictionary indexer, so an unknown ID throws KeyNotFoundException; call
            // ContainsTask first when the ID may be absent.
            return _tasksByID[id];
        }

        public bool ContainsTask(int id)
        {
            return _tasksByID.ContainsKey(id);
        }


        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ProjectTask task in e.NewItems)
                {
                    // Handlers are attached here and detached on removal. A task moved by
                    // item_SortOrderChanged is therefore unsubscribed and resubscribed by the
                    // Remove and Add that the move triggers.
                    task.SortOrderChanged += item_SortOrderChanged;
                    task.PropertyChanged += item_PropertyChanged;
                    _tasksByID[task.ID] = task;

                    // Any added task may widen the overall span, so the top task's dates are
                    // marked for recomputation.
                    _project.TopProjectTask.IsDirty = true;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ProjectTask task in e.OldItems)
                {
                    task.SortOrderChanged -= item_SortOrderChanged;
                    task.PropertyChanged -= item_PropertyChanged;
                    _tasksByID.Remove(task.ID);
                }
            }

            base.OnCollectionChanged(e);
        }


        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartDate" || e.PropertyName == "EndDate" || e.PropertyName == "Effort")
            {
                _project.TopProjectTask.IsDirty = true;
            }

            if (e.PropertyName == "Effort")
            {
                var task = sender as ProjectTask;
                // Assignment works are updated only for tasks whose IsInit is true; effort changes
                // before that are ignored here.
                if (task.IsInit)
                {
                    _project.UpdateAssignmentWorks(task);
                }
            }

            if (e.PropertyName == "AssignedResources")
            {
                var task = sender as ProjectTask;
                if (task != null && task.IsInit)
                {
                    _project.ValidateAssignmentEntries(task);
                }
            }
        }

        
        private void item_SortOrderChanged(object sender, SortOrderChangedEventArgs args)
        {
            var prevOrderIndex = IndexOf(sender as ProjectTask);
            var newOrderIndex = _project.SortOrderToListIndex(args.NewSortOrder);
            if (prevOrderIndex != newOrderIndex)
            {
                // The task is removed before the target index is used, so the index refers to the
                // shortened list. With five tasks, moving the one at index 1 to index 6 leaves
                // four, and since 4 <= 6 the task is appended.
                RemoveAt(prevOrderIndex);

                if (Count <= newOrderIndex)
                {
                    Add(sender as ProjectTask);
                }
                else
                {
                    Insert(newOrderIndex, sender as ProjectTask);
                }
            }
        }

    }

    public class TopProjectTask : ProjectTask
    {
        private bool _validating;
        public TopProjectTask(XElement element, XElementSubElementNames names, XNamespace ns, XDocument doc, Project project) : base(element, names, ns, doc, project)
        {
        }

        public override DateTime StartDate
        {
            get 
            {
                if (IsDirty)
                {
                    ValidateDates();
                }
                
                return base.StartDate;
            }
            set 
            { 
                base.StartDate = value;
            }
        }

        public override DateTime EndDate 
        {
            get
            {
                if (IsDirty)
                {
                    ValidateDates();
                }

                return base.EndDate;
            }
            set
            {
                base.EndDate = value;
            }
        }

        public void ValidateDates()
        {
            // Reading a task's dates inside the loop can reach this top task's own getters, which
            // would call ValidateDates again. The flag makes that nested call return at once.
            if (_validating)
            {
                return;
            }
            try
            {
                _validating = true;
                if (IsDirty)
                {
                    // Starting from the current dates means the span only widens. A top start of
                    // the 1st with tasks starting on the 3rd stays at the 1st, while a task
                    // starting earlier pulls it back.
                    var start = base.StartDate;
                    var end = base.EndDate;
                    foreach (var task in Project.Tasks)
                    {
                        if (task.StartDate < start)
                        {
                            start = task.StartDate;
                        }
                        if (task.EndDate > end)
                        {
                            end = task.EndDate;
                        }
                    }
                    base.StartDate = start;
                    base.EndDate = end;
                    IsDirty = false;
                }
            }
            finally
            {
                // Resetting the flag in finally keeps the guard from staying on if a task's date
                // getter throws.
                _validating = false;
            }
            
        }
    }
}

/*
 * Keeps a tree of resources in step with their planned work and the load it puts on each day.
 * Adding a non-parent item to Tasks links it to this resource, spreads its hours into Days, and
 * walks up the ParentViewModel chain so each ancestor gets a clone of it in its own Days and
 * subscribes to its changes. Removal undoes the same steps. When an item's time changes, each
 * subscribed view model swaps the old load for the new one and raises ChildTaskChanged. Time and
 * TaskCount roll up over the child view models built from Resource.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Elvedex.SYRELIN.Common.Collections;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    public class ResourceViewModel : BaseViewModel, INamed, IDisposable, IPlanResource
    {
        #region Events

        /// <summary>
        /// Raised from LoadChanged by the owning view model and by each ancestor subscribed to the
        /// work, after its Days were updated.
        /// </summary>
        public event EventHandler<ChildTaskChanged> ChildTaskChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Null at the root; load of tasks added here is copied to every view model along this
        /// chain.
        /// </summary>
        public ResourceViewModel ParentViewModel { get; set; }
        #endregion

        #region Public methods

        /// <summary>
        /// Subscribes to Tasks before anything can be added, then builds child view models
        /// recursively, each with this one as parent.
        /// </summary>
        public ResourceViewModel(Resource resource)
        {
            Resource = resource;
            Days = new ObservableDictionary<DateTime, WorkDay>();
            Tasks = new ObservableCollection<ResourceWorkViewModel>();
            Tasks.CollectionChanged += TasksCollectionChangedOnItem;
            if (resource.HasChild)
            {
                InitChildResources(resource);
            }
        }

        /// <summary>
        /// ParentViewModel is set after the chained constructor runs, while Tasks is still empty,
        /// so no load has been pushed up yet.
        /// </summary>
        public ResourceViewModel(Resource resource, ResourceViewModel parentViewModel) : this(resource)
        {
            ParentViewModel = parentViewModel;
        }

        /// <summary>
        /// Only Add and Remove are handled; any other action just raises TaskCount and Time at the
        /// end.
        /// </summary>
        private void TasksCollectionChangedOnItem(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ResourceWorkViewModel newItem in e.NewItems)
                {
                    if (!newItem.IsParent)
                    {
                        // The item is pointed at this resource first, so each ancestor's clone
                        // gets this resource through SetResource.
                        newItem.Resource = this;
                        newItem.PropertyChanged += UpdateTimeFromEffort;
                        newItem.TimeChanged += LoadChanged;
                        AddLoad(newItem);

                        // Each ancestor holds its own clone in Days but subscribes to the original
                        // item, so later time or effort changes reach every level directly.
                        for (var viewModel = ParentViewModel; viewModel != null; viewModel = viewModel.ParentViewModel)
                        {
                            if(newItem.IsParent)
                                break;

                            var clone = newItem.Clone() as ResourceWorkViewModel;
                            clone.SetResource(newItem.Resource);

                            viewModel.AddLoad(clone);

                            newItem.TimeChanged += viewModel.LoadChanged;
                            newItem.PropertyChanged += viewModel.UpdateTimeFromEffort;

                            viewModel.OnPropertyChanged("TaskCount");
                            viewModel.OnPropertyChanged("Time");
                        }
                    }
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ResourceWorkViewModel oldItem in e.OldItems)
                {
                    // Parent items were never linked on add and are skipped, except those flagged
                    // IsNewParentTask, whose load is still removed.
                    if (!oldItem.IsParent || oldItem.IsNewParentTask)
                    {
                        oldItem.PropertyChanged -= UpdateTimeFromEffort;
                        oldItem.TimeChanged -= LoadChanged;
                        DeleteLoad(oldItem);
                        for (var viewModel = ParentViewModel; viewModel != null; viewModel = viewModel.ParentViewModel)
                        {
                            if(oldItem.IsParent && !oldItem.IsNewParentTask)
                                break;

                            // DeleteLoad matches by work ID, so a fresh clone finds the entry the
                            // ancestor's earlier clone added.
                            var clone = oldItem.Clone() as ResourceWorkViewModel;
                            clone.SetResource(oldItem.Resource);

                            viewModel.DeleteLoad(clone);

                            oldItem.PropertyChanged -= viewModel.UpdateTimeFromEffort;
                            oldItem.TimeChanged -= viewModel.LoadChanged;

                            viewModel.OnPropertyChanged("TaskCount");
                            viewModel.OnPropertyChanged("Time");
                        }
                    }
                }
            }

            OnPropertyChanged("TaskCount");
            OnPropertyChanged("Time");
        }

        public Resource Resource { get; private set; }

        public WorkShedule WorkShedule { get; set; }

        public ObservableCollection<ResourceWorkViewModel> Tasks { get; private set; }

        public ObservableDictionary<DateTime, WorkDay> Days { get; private set; }

        public ObservableCollection<ResourceViewModel> ResourceViewModels { get; set; }

        public bool HasChild => ResourceViewModels != null && ResourceViewModels.Count > 0;

        /// <summary>
        /// Rounds the summed Effort of non-parent tasks to a whole number, midpoints to even (1.5 +
        /// 1.0 = 2.5 gives 2), and adds each child resource's already rounded Time.
        /// </summary>
        public int Time
        {
            get
            {
                if (HasChild)
                    return ResourceViewModels.Sum(r => r.Time) + (int)Math.Round(Tasks.Where(task => !task.IsParent).Sum(task => task.Effort), 0);
                return (int)Math.Round(Tasks.Where(task => !task.IsParent).Sum(task => task.Effort), 0);
            }
        }

        public int TaskCount
        {
            get
            {
                return GetChildCountForResource(this);
            }
        }

        /// <summary>
        /// Counts non-parent tasks here and, recursively, below: 2 own leaf tasks plus a child
        /// holding 3 gives 5.
        /// </summary>
        private static int GetChildCountForResource(ResourceViewModel resource)
        {
            int count = resource.Tasks.Count(task => !task.IsParent);
            if (resource.HasChild && resource.ResourceViewModels.Count > 0)
                count += resource.ResourceViewModels.Sum(resourceViewModel => GetChildCountForResource(resourceViewModel));
            return count;
        }

        #endregion

        #region Private methods

        string INamed.Name => Resource.Name;

        /// <summary>
        /// For each date from the start date to the end date inclusive, this skips days with no
        /// calendar duration and days with zero working hours. On the other days it gets or creates
        /// the WorkDay and appends one entry. Work from Monday 10:00 to Wednesday 09:00 checks all
        /// three days.
        /// </summary>
        private void AddLoad(ResourceWorkViewModel work)
        {
            // Если работа является родительской, добавлять её не нужно
            if (work.IsParent)
                return;
            var calendar = work.Calendare.Schedule.WorkTimeScheduleProvider;

            var start = work.StartTime.Date;
            var end = work.EndTime.Date;

            for (DateTime day = start; day <= end; day = day.AddDays(1))
            {
                if (calendar(day).Duration <= TimeSpan.Zero)
                    continue;

                var employmentData = new WorkDayLoadData { Hours = work.GetWorkingHours(day), Work = work };

                if (employmentData.Hours == 0)
                    continue;

                WorkDay workDay;
                if (Days.ContainsKey(day))
                {
                    workDay = Days[day];
                }
                else
                {
                    workDay = new WorkDay { Date = day, Resource = Resource };
                    Days.Add(day, workDay);
                }

                workDay.EmploymentData.Add(employmentData);
            }
        }

        /// <summary>
        /// Covers the same date range and, on each working day present in Days, removes the first
        /// entry with the same work ID. A day left empty is dropped, and absent days are skipped.
        /// </summary>
        private void DeleteLoad(ResourceWorkViewModel work)
        {
            var start = work.StartTime.Date;
            var end = work.EndTime.Date;

            for (DateTime day = start; day <= end; day = day.AddDays(1))
            {
                if (work.Calendare.Schedule.WorkTimeScheduleProvider(day).Duration <= TimeSpan.Zero)
                    continue;
                if (!Days.ContainsKey(day))
                    continue;

                var workDay = Days[day];
                var employmentData = workDay.EmploymentData;

                var data = employmentData.FirstOrDefault(d => d.Work.ID == work.ID);
                if (data != null)
                {
                    employmentData.Remove(data);
                }

                if (employmentData.Count == 0)
                {
                    Days.Remove(workDay.Date);
                }
            }
        }

        /// <summary>
        /// Old load is removed before the new is added, so if both versions share an ID, DeleteLoad
        /// cannot remove the entries just added.
        /// </summary>
        private void LoadChanged(ResourceWorkViewModel newWork, ResourceWorkViewModel oldWork)
        {
            DeleteLoad(oldWork);
            AddLoad(newWork);
            ChildTaskChanged?.Invoke(this, new ChildTaskChanged(newWork, oldWork));
        }

        /// <summary>
        /// Only an Effort change affects Time.
        /// </summary>
        private void UpdateTimeFromEffort(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Effort")
            {
                OnPropertyChanged("Time");
            }
        }

        /// <summary>
        /// Replaces the child collection with one new view model per child resource, each with this
        /// one as its parent.
        /// </summary>
        public void InitChildResources(Resource resource)
        {
            ResourceViewModels = new ObservableCollection<ResourceViewModel>(resource.Resources.Select(r=>new ResourceViewModel(r, this)));
        }
        #endregion

        /// <summary>
        /// Disposing a WorkDay also disposes the work held by its entries.
        /// </summary>
        public void Dispose()
        {
            if (Tasks != null)
            {
                foreach (ResourceWorkViewModel task in Tasks)
                {
                    task.Dispose();
                }
            }
            if (ResourceViewModels != null)
            {
                foreach (ResourceViewModel resourceViewModel in ResourceViewModels)
                {
                    resourceViewModel.Dispose();
                }
            }
            if (Days != null)
            {
                foreach (WorkDay workDay in Days.Values)
                {
                    workDay.Dispose();
                }
            }
        }

        /// <summary>
        /// The constructor already built child view models; they are replaced by clones of the
        /// current children made with the new instance as parent, so their cloned tasks push load
        /// into it. Own tasks are then cloned into Tasks, and the add handler rebuilds Days and the
        /// load on ancestors.
        /// </summary>
        public object Clone(ResourceViewModel parentViewModel = null)
        {
            var retVal = parentViewModel == null ? new ResourceViewModel(Resource) : new ResourceViewModel(Resource, parentViewModel);
            if (ResourceViewModels != null)
            {
                retVal.ResourceViewModels.Clear();
                foreach (var resourceViewModel in ResourceViewModels)
                {
                    retVal.ResourceViewModels.Add(resourceViewModel.Clone(retVal) as ResourceViewModel);
                }
            }
            foreach (var task in Tasks)
            {
                retVal.Tasks.Add(task.Clone() as ResourceWorkViewModel);
            }

            return retVal;
        }
    }
}

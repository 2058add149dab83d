/*
 * Builds the project dashboard data: UpdateAsync fetches finished plans, then on a worker thread
 * takes the actual plans the current user is not blocked from and sorts them into state buckets
 * using the flags PlanStateCalculator reports for the current TimePeriod. Each bucket is filled
 * first in a private list, and the public collection is then replaced with a new one built from
 * that list. After the worker finishes, UpdateAsync raises change notifications and rebuilds the
 * pie chart slices, with each slice showing its share of the summed bucket counts, and then clears
 * IsCalculating. Dispose clears and nulls every collection, including the private lists, so the
 * instance must not be updated after disposal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools.StateCalculators;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    public class DashBoardProjectsViewModel : DashBoardItem, IDisposable
    {
        /// <summary>
        /// Initial value of AllProjectsBudget; nothing in this class changes it afterwards.
        /// </summary>
        private const int DEFAULT_BUDGET = 16543216;

        /// <summary>
        /// These labels are read from localized resources once, when the type is initialized, so a
        /// later change of UI culture does not change them.
        /// </summary>
        public static readonly string PLANNED_PROJECTS_LABEL =
            Resources.InDeveloping;
        public static readonly string OUTDATED_BEGIN_PROJECTS_LABEL =
            Resources.OutOfDateStartHeader;
        public static readonly string STARTED_PROJECTS_LABEL =
            Resources.InWork;
        public static readonly string OUTDATED_END_PROJECTS_LABEL =
            Resources.OutOfDateEndHeader;
        public static readonly string COMPLETED_PROJECTS_LABEL =
            Resources.CompleteAllTasks;
        public static readonly string FINISHED_PROJECTS_LABEL =
            Resources.Finished;

        /// <summary>
        /// Sum of all six bucket counts from the last update, used as the denominator in
        /// PercentValue; it stays zero until the first update finishes.
        /// </summary>
        private int _totalProjectsCount;
        /// <summary>
        /// Starts true so a bound view shows the busy state before the first update completes.
        /// </summary>
        private bool _isCalculating = true;

        /// <summary>
        /// Every collection is created empty here, so bindings and UpdateDiagramData have non-null
        /// collections before the first update.
        /// </summary>
        public DashBoardProjectsViewModel()
        {
            AllProjectsBudget = DEFAULT_BUDGET;
            ProjectsCollection = new ObservableCollection<PieChartDataModel>();
            AllProjects = new ObservableCollection<ShortPlanViewModel>();
            PlanedProjects = new ObservableCollection<ShortPlanViewModel>();
            PlanedProjectsInner = new List<ShortPlanViewModel>();
            OutdatedBeginProjects = new ObservableCollection<ShortPlanViewModel>();
            OutdatedBeginProjectsInner = new List<ShortPlanViewModel>();
            StartedProjects = new ObservableCollection<ShortPlanViewModel>();
            StartedProjectsInner = new List<ShortPlanViewModel>();
            OutdatedEndProjects = new ObservableCollection<ShortPlanViewModel>();
            OutdatedEndProjectsInner = new List<ShortPlanViewModel>();
            CompletedProjects = new ObservableCollection<ShortPlanViewModel>();
            CompletedProjectsInner = new List<ShortPlanViewModel>();
            FinishedProjects = new ObservableCollection<ShortPlanViewModel>();
            FinishedProjectsInner = new List<ShortPlanViewModel>();
        }

        public int AllProjectsBudget { get; private set; }

        public ObservableCollection<ShortPlanViewModel> AllProjects { get; private set; }

        public ObservableCollection<ShortPlanViewModel> PlanedProjects { get; private set; }

        /// <summary>
        /// Each private list is filled on the worker thread, and the matching public collection is
        /// rebuilt from it only after every plan has been sorted.
        /// </summary>
        private List<ShortPlanViewModel> PlanedProjectsInner { get; set; }

        public ObservableCollection<ShortPlanViewModel> OutdatedBeginProjects { get; private set; }

        private List<ShortPlanViewModel> OutdatedBeginProjectsInner { get; set; }

        public ObservableCollection<ShortPlanViewModel> StartedProjects { get; private set; }

        private List<ShortPlanViewModel> StartedProjectsInner { get; set; }

        public ObservableCollection<ShortPlanViewModel> OutdatedEndProjects { get; private set; }

        private List<ShortPlanViewModel> OutdatedEndProjectsInner { get; set; }

        public ObservableCollection<ShortPlanViewModel> CompletedProjects { get; private set; }

        private List<ShortPlanViewModel> CompletedProjectsInner { get; set; }

        public ObservableCollection<ShortPlanViewModel> FinishedProjects { get; private set; }

        private List<ShortPlanViewModel> FinishedProjectsInner { get; set; }


        public ObservableCollection<PieChartDataModel> ProjectsCollection { get; private set; }

        public bool IsCalculating
        {
            get { return _isCalculating; }
            private set
            {
                // Notification is raised only on an actual change, so repeated assignments of the
                // same value stay silent.
                if (value == _isCalculating) return;
                _isCalculating = value;
                OnPropertyChanged("IsCalculating");
            }
        }

        /// <summary>
        /// Example: value 3 with a total of 7 gives 3/7*100 ≈ 42.86, which rounds to 43 and yields
        /// "43%". Math.Round rounds halves to even, so 1 of 200 gives 0.5, which rounds to 0 and
        /// returns an empty label.
        /// </summary>
        private string PercentValue(int value)
        {
            // Returning early avoids a division by zero, which with float would produce NaN or
            // infinity text rather than an exception.
            if (_totalProjectsCount == 0)
                return string.Empty;
            var percentValue = Math.Round((float)value / _totalProjectsCount * 100).ToString(CultureInfo.InvariantCulture);
            if (percentValue != "0")
                return percentValue + "%";
            else
                return string.Empty;
        }

        private PieChartDataModel GetChartDataModel(int taskCount, string toolTip)
        {
            // The slice carries the percent text, the localized label as its tooltip, and the raw
            // count.
            return new PieChartDataModel(PercentValue(taskCount), toolTip, taskCount);
        }

        /// <summary>
        /// If UpdateProjectDataAsync throws, the remaining steps are skipped and IsCalculating
        /// stays true, because nothing here catches the exception.
        /// </summary>
        public async Task UpdateAsync()
        {
            IsCalculating = true;

            await UpdateProjectDataAsync();

            // The bucket properties now hold new collection instances, so bindings only pick them
            // up through these notifications. They are raised after the await, on the caller's
            // context.
            OnPropertyChanged("AllProjects");
            OnPropertyChanged("PlanedProjects");
            OnPropertyChanged("OutdatedBeginProjects");
            OnPropertyChanged("StartedProjects");
            OnPropertyChanged("OutdatedEndProjects");
            OnPropertyChanged("CompletedProjects");
            OnPropertyChanged("FinishedProjects");

            // This runs after the await because it mutates ProjectsCollection in place, and the
            // percentages need _totalProjectsCount from the finished update.
            UpdateDiagramData();
            OnPropertyChanged("ProjectsCollection");

            IsCalculating = false;
        }

        private async Task UpdateProjectDataAsync()
        {
            // Finished plans are fetched before the worker thread starts; plans the current user
            // is blocked from are then dropped.
            var finishedPlans = await NavigationManager.Instance.PlanList.GetFinishedPlansAsync();

            var finishedAvailablePlans = new ObservableCollection<ShortPlanViewModel>(finishedPlans.Where(x => !x.HasCurrentUserBlocked));

            await Task.Run(() =>
            {
                AllProjects =
                    new ObservableCollection<ShortPlanViewModel>(
                        PlanListViewModel.ActualPlans.Where(x => !x.HasCurrentUserBlocked));
                // Five of the bucket properties are null while they are rebuilt; no notification
                // is raised until UpdateAsync resumes.
                PlanedProjects =null;
                OutdatedBeginProjects =null;
                StartedProjects =null;
                OutdatedEndProjects =null;
                CompletedProjects =null;

                // The lists are cleared so entries from the previous update do not carry over.
                PlanedProjectsInner.Clear();
                OutdatedBeginProjectsInner.Clear();
                StartedProjectsInner.Clear();
                OutdatedEndProjectsInner.Clear();
                CompletedProjectsInner.Clear();

                foreach (var plan in AllProjects)
                {
                    AddProjectToCollections(plan);
                }

                PlanedProjects = new ObservableCollection<ShortPlanViewModel>(PlanedProjectsInner);
                OutdatedBeginProjects = new ObservableCollection<ShortPlanViewModel>(OutdatedBeginProjectsInner);
                StartedProjects = new ObservableCollection<ShortPlanViewModel>(StartedProjectsInner);
                OutdatedEndProjects = new ObservableCollection<ShortPlanViewModel>(OutdatedEndProjectsInner);
                CompletedProjects = new ObservableCollection<ShortPlanViewModel>(CompletedProjectsInner);
                // The finished bucket comes from the separate finished-plan source, filtered by
                // IsFinishedPlan, not from the state flags.
                FinishedProjects =
                    new ObservableCollection<ShortPlanViewModel>(
                        finishedAvailablePlans.Where(plan => PlanStateCalculator.Instanse.IsFinishedPlan(plan, TimePeriod)));

                // Example: 2 planned, 1 outdated start, 3 started, 0 outdated end, 1 completed and
                // 4 finished give a total of 11. A plan that carries two flags is counted twice.
                _totalProjectsCount = PlanedProjects.Count + OutdatedBeginProjects.Count + StartedProjects.Count +
                                      OutdatedEndProjects.Count + CompletedProjects.Count + FinishedProjects.Count;
            });
        }

        /// <summary>
        /// Each flag is tested on its own, so one plan can be added to several buckets, or to none
        /// if no tested flag is set.
        /// </summary>
        private void AddProjectToCollections(ShortPlanViewModel plan)
        {
            var calcState = PlanStateCalculator.Instanse.GetFilteredPlanState(plan, TimePeriod);
            if (calcState.HasFlag(FilteredPlanState.Planed))
            {
                PlanedProjectsInner.Add(plan);
            }

            if (calcState.HasFlag(FilteredPlanState.OutOfDateStart))
            {
                OutdatedBeginProjectsInner.Add(plan);
            }

            if (calcState.HasFlag(FilteredPlanState.Start))
            {
                StartedProjectsInner.Add(plan);
            }

            if (calcState.HasFlag(FilteredPlanState.OutOfDateEnd))
            {
                OutdatedEndProjectsInner.Add(plan);
            }

            if (calcState.HasFlag(FilteredPlanState.Complite))
            {
                CompletedProjectsInner.Add(plan);
            }
        }

        /// <summary>
        /// Six slices are added in a fixed order. Because each percentage is rounded separately,
        /// the shown percentages need not add up to 100.
        /// </summary>
        private void UpdateDiagramData()
        {
            ProjectsCollection.Clear();
            ProjectsCollection.Add(GetChartDataModel(PlanedProjects.Count, PLANNED_PROJECTS_LABEL));
            ProjectsCollection.Add(GetChartDataModel(OutdatedBeginProjects.Count, OUTDATED_BEGIN_PROJECTS_LABEL));
            ProjectsCollection.Add(GetChartDataModel(StartedProjects.Count, STARTED_PROJECTS_LABEL));
            ProjectsCollection.Add(GetChartDataModel(OutdatedEndProjects.Count, OUTDATED_END_PROJECTS_LABEL));
            ProjectsCollection.Add(GetChartDataModel(CompletedProjects.Count, COMPLETED_PROJECTS_LABEL));
            ProjectsCollection.Add(GetChartDataModel(FinishedProjects.Count, FINISHED_PROJECTS_LABEL));
        }

        #region Dispose

        /// <summary>
        /// The null-conditional calls let a second Dispose run without throwing, since every member
        /// is already null by then.
        /// </summary>
        private void ReleaseUnmanagedResources()
        {
            AllProjects?.Clear();
            AllProjects = null;

            CompletedProjectsInner?.Clear();
            CompletedProjectsInner = null;

            CompletedProjects?.Clear();
            CompletedProjects = null;

            FinishedProjectsInner?.Clear();
            FinishedProjectsInner = null;

            FinishedProjects?.Clear();
            FinishedProjects = null;

            OutdatedBeginProjectsInner?.Clear();
            OutdatedBeginProjectsInner = null;

            OutdatedBeginProjects?.Clear();
            OutdatedBeginProjects = null;

            OutdatedEndProjectsInner?.Clear();
            OutdatedEndProjectsInner = null;

            OutdatedEndProjects?.Clear();
            OutdatedEndProjects = null;

            PlanedProjectsInner?.Clear();
            PlanedProjectsInner = null;

            PlanedProjects?.Clear();
            PlanedProjects = null;

            StartedProjectsInner?.Clear();
            StartedProjectsInner = null;

            StartedProjects?.Clear();
            StartedProjects = null;
            
            ProjectsCollection?.Clear();
            ProjectsCollection = null;

        }

        /// <summary>
        /// The disposing flag is not used; the finalizer is empty, so this is only reached through
        /// the public Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ReleaseUnmanagedResources();
        }

        public void Dispose()
        {
            Dispose(true);
            // This removes the object from the finalization queue, so the empty finalizer never
            // runs after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        ~DashBoardProjectsViewModel()
        {
        }

        #endregion
    }
}

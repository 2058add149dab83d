/*
 * Builds a per-resource view of work load across plans, with department groups and filters over
 * the resource list. CreateAsync picks the plans: the given plan alone when it is a template,
 * otherwise PlanListViewModel.ActualPlans. It then constructs the model, whose constructor takes
 * the resource list from a ResourceLoadObserver, groups it by department and shows it unfiltered.
 * FillResourceListAsync then attaches one ResourceWorkViewModel per task and resource usage. Later
 * changes come through the observer's subscriptions to work events, AddResourceLoad,
 * RemoveResourceLoadObserver and UpdateResourceLoadSummaryTasks. Two filter paths rebuild the
 * shared FilteredResources, and each path clears the other's name text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.Observers;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    /// <summary>
    /// Модель для ведения сводных работ на ресурсы проекта.
    /// </summary>
    public class ResourcesLoadViewModel : NavigationTargetViewModel
    {
        /// <summary>
        /// Модель информации о проекте.
        /// </summary>
        private readonly ShortPlanViewModel _projectInfo;

        /// <summary>
        /// Наблюдатель за использованием ресурсов.
        /// </summary>
        private readonly ResourceLoadObserver _observer;

        /// <summary>
        /// Фильтр для имени(название ресурсов).
        /// </summary>
        private string _nameFilter;

        /// <summary>
        /// Фильтр для имени(имя сотрудников только).
        /// </summary>
        private string _employeeNameFilter;

        /// <summary>
        /// Фильтр для групп.
        /// </summary>
        private List<string> _divisionFilter = new List<string>();

        /// <summary>
        /// Фильтр для должностей.
        /// </summary>
        private List<string> _positionFilter = new List<string>();

        /// <summary>
        /// Спмсок идентификаторов ресурсов.
        /// </summary>
        private HashSet<ResourceId> _filteredResourceIds;

        /// <summary>
        /// Список проектов.
        /// </summary>
        private readonly IEnumerable<ShortPlanViewModel> _projects;

        /// <summary>
        /// Создаёт модель представления для ведения сводных работ на ресурсы.
        /// </summary>
        /// <param name="projectInfo">Модель-представления проекта.</param>
        /// <param name="resourcesPool">Пул всех доступных ресурсов.</param>
        /// <param name="projects">Список проектов для расчета.</param>
        /// <param name="services">Поставщик сервисов.</param>
        public ResourcesLoadViewModel(ShortPlanViewModel projectInfo, IEnumerable<Resource> resourcesPool, IEnumerable<ShortPlanViewModel> projects, IServiceProvider services)
            : base(NavigationType.Launcher, services)
        {
            _observer = new ResourceLoadObserver(projectInfo?.Model, resourcesPool);
            // Resources is taken from the observer and must be set before GroupInit and
            // FilterInit, which both read it. With a null projectInfo the observer receives a null
            // model and ProjectEndTime stays null.
            Resources = _observer.Resources;
            _projectInfo = projectInfo;
            _filteredResourceIds = new HashSet<ResourceId>();
            _projects = projects;
            // GroupInit runs before FilterInit and turns null departments into empty strings, so
            // the groups and the filters see the same department values.
            GroupInit();
            // FilterInit creates FilteredResources and sets both list filters to null, meaning
            // off, so the first pass shows every top-level resource; the list initializers on the
            // fields are overwritten here.
            FilterInit();
            ProjectEndTime = projectInfo?.BaseEndTime;
        }

        /// <summary>
        /// Создаёт модель представления для ведения сводных работ на ресурсы.
        /// </summary>
        /// <param name="projectInfo">Модель-представления проекта.</param>
        /// <param name="resourcesPool">Пул всех доступных ресурсов.</param>
        /// <param name="services">Поставщик сервисов.</param>
        /// <param name="token">Токен синхронизации потоков.</param>
        public static async Task<ResourcesLoadViewModel> CreateAsync(ShortPlanViewModel projectInfo, IEnumerable<Resource> resourcesPool, IServiceProvider services, CancellationToken token)
        {
            FileLogger.Log("(ResourcesLoad) Создание модели-представления загрузки ресурсов", projectInfo?.PlanName);
            // A template is loaded alone, as a one-item collection; any other plan, or null, is
            // loaded against PlanListViewModel.ActualPlans, which is also kept in _projects for
            // resources added later.
            var projects = projectInfo != null && projectInfo.IsTemplate
                               ? new ObservableCollection<ShortPlanViewModel> { projectInfo }
                               : PlanListViewModel.ActualPlans;
            var viewModel = new ResourcesLoadViewModel(projectInfo, resourcesPool, projects, services);
            // Tasks are attached after construction, so the filtered list already holds the same
            // ResourceViewModel objects that receive them. A cancellation or parse error
            // propagates from here, so the model is not returned and the closing log line is not
            // written.
            await viewModel.FillResourceListAsync(projects, token);
            
            FileLogger.Log("(ResourcesLoad) Создание модели-представления загрузки ресурсов завершена", projectInfo?.PlanName);
            return viewModel;
        }

        /// <summary>
        /// Добавить новый ресурс в список.
        /// </summary>
        /// <param name="resourceToAdd">Ресурс.</param>
        public void AddResourceLoad(Resource resourceToAdd)
        {
            // The new resource gets its tasks before it is added. The filter is then reapplied, so
            // it appears in FilteredResources only if it passes the current department, position
            // and name filters; this also clears the employee name text.
            var addedResource = new ResourceViewModel(resourceToAdd);
            FillResourceTasks(addedResource);
            Resources.Add(addedResource);
            OnApplyFilter();
        }

        /// <summary>
        /// Создаёт модель представления с заданным типом навигации.
        /// </summary>
        /// <param name="navigationType">Тип навигации.</param>
        /// <param name="services">Поставщик сервисов.</param>
        protected ResourcesLoadViewModel(NavigationType navigationType, IServiceProvider services)
            : base(navigationType, services)
        {
        }

        /// <summary>
        /// Время начала горячей диаграммы.
        /// </summary>
        public DateTime HotChartStart { get; protected set; }

        /// <summary>
        /// Время окончания горячей диаграммы.
        /// </summary>
        public DateTime HotChartEnd { get; protected set; }

        /// <summary>
        /// Время окончания проекта.
        /// Используется для формирования линии окончания проекта.
        /// </summary>
        public DateTime? ProjectEndTime { get; set; }

        /// <summary>
        /// Группы ресурсов.
        /// </summary>
        public ObservableCollection<GroupViewModel> Groups { get; protected set; }

        /// <summary>
        /// Коллекция ресурсов.
        /// </summary>
        public List<ResourceViewModel> Resources { get; protected set; }

        /// <summary>
        /// Фильтрованная коллекция ресурсов.
        /// </summary>
        public ObservableCollection<ResourceViewModel> FilteredResources { get; protected set; }

        /// <summary>
        /// Отфильтрованные ресурсы по отделу.
        /// </summary>
        public List<string> DivisionFilter
        {
            get
            {
                return _divisionFilter;
            }

            set
            {
                // Null turns the department filter off, while an empty list matches no resource.
                // The filter is applied before the change notifications, so bound views read the
                // rebuilt FilteredResources.
                _divisionFilter = value;
                OnApplyFilter();
                OnPropertyChanged(nameof(DivisionFilter));
                OnPropertyChanged(nameof(IsDivisionFiltered));
            }
        }

        /// <summary>
        /// Отфильтрованные ресурсы по должности.
        /// </summary>
        public List<string> PositionFilter
        {
            get
            {
                return _positionFilter;
            }

            set
            {
                // Positions are matched against Resource.Description by exact value: ["Engineer"]
                // keeps only resources whose Description is "Engineer".
                _positionFilter = value;
                OnApplyFilter();
                OnPropertyChanged(nameof(PositionFilter));
                OnPropertyChanged(nameof(IsPositionFiltered));
            }
        }

        /// <summary>
        /// Строка фильтур по имени.
        /// </summary>
        public string NameFilter
        {
            get
            {
                return _nameFilter;
            }

            set
            {
                // The name filter is a case-insensitive substring match on Resource.Name, so "iv"
                // keeps "Ivanov". Applying it clears the employee name text.
                _nameFilter = value;
                OnApplyFilter();
                OnPropertyChanged(nameof(NameFilter));
                OnPropertyChanged(nameof(IsNameFiltered));
            }
        }

        /// <summary>
        /// True, если ввдим фильтр по имени.
        /// </summary>
        public bool IsNameFiltered
        {
            get
            {
                // Null and empty both count as no name filter for this flag.
                return !string.IsNullOrEmpty(NameFilter);
            }
        }

        /// <summary>
        /// True, если фильтрация по должности включена.
        /// </summary>
        public bool IsPositionFiltered
        {
            get
            {
                // True for any non-null list, including an empty one.
                return PositionFilter != null;
            }
        }

        /// <summary>
        /// True, если фильтрация по отделу включена.
        /// </summary>
        public bool IsDivisionFiltered
        {
            get
            {
                return DivisionFilter != null;
            }
        }

        /// <summary>
        /// Имя для фильтрации.
        /// </summary>
        public string EmployeeNameFilter
        {
            get
            {
                return _employeeNameFilter;
            }

            set
            {
                // Goes through the separate employee path, which filters by name through the whole
                // hierarchy and clears the NameFilter text.
                _employeeNameFilter = value;
                OnApplyEmployeeFilter();
            }
        }

        /// <summary>
        /// Добавляет наблюдателя за ресурсами для работ.
        /// </summary>
        /// <param name="task">Работа.</param>
        public void AddResourceLoadObserver(WorkViewModel task)
        {
            // Each call adds another subscription, so the observer's Observe handler reacts to
            // this work's ResourcesChanged events.
            task.ResourcesChanged += _observer.Observe;
        }

        /// <summary>
        /// Удаляет наблюдателя за ресурсами для работ.
        /// </summary>
        /// <param name="task">Работа.</param>
        public void RemoveResourceLoadObserver(WorkViewModel task)
        {
            // After unsubscribing, the work's entry is removed from each resource it uses, matched
            // by the work's GuidId. Only the first matching entry per resource is removed, and
            // resource IDs the observer does not find are skipped.
            task.ResourcesChanged -= _observer.Observe;
            var resources = task.Resources;
            foreach (var pair in Helper.ResourcesUsageList(resources))
            {
                var resource = _observer.GetResourceById(pair.Key);
                var resourceTask = resource?.Tasks.FirstOrDefault(t => t.ID == task.GuidId);

                if (resourceTask != null)
                {
                    resource.Tasks.Remove(resourceTask);
                }
            }
        }

        /// <summary>
        /// Обновить сводные работы в ресурсах.
        /// </summary>
        /// <param name="work">Работа.</param>
        public void UpdateResourceLoadSummaryTasks(WorkViewModel work)
        {
            // Helper.ResourcesUsageList parses the work's resource string into pairs of resource
            // ID and usage amount. Each pair is passed, together with the work, to the observer's
            // RemoveOldSummaryTask.
            foreach (var pair in Helper.ResourcesUsageList(work.Resources))
            {
                _observer.RemoveOldSummaryTask(work, pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Убирает подписки на события внутри текущей модели. Используется вместо метода Dispose
        /// </summary>
        internal void Dispose()
        {
            // Unsubscribes the observer from the tasks in _projectInfo.TaskItems; this step is
            // skipped when there is no project.
            if (_observer != null && _projectInfo != null)
            {
                foreach (var task in _projectInfo.TaskItems)
                {
                    task.ResourcesChanged -= _observer.Observe;
                }
            }

            // Only the top-level entries of Resources are disposed here.
            foreach (var resourceViewModel in Resources)
            {
                resourceViewModel.Dispose();
            }
        }

        /// <summary>
        /// Фильтрует ресурсы по имени.
        /// </summary>
        private void OnApplyFilter()
        {
            // ResourcesTreeToList fills allResourceViewModels from Resources. The filtered branch
            // searches this list, while the unfiltered branch copies only the top-level Resources.
            var allResourceViewModels = new List<ResourceViewModel>();
            Resources.ResourcesTreeToList(allResourceViewModels);
            // The two filter paths exclude each other: applying this one blanks the employee name
            // text without a change notification.
            _employeeNameFilter = string.Empty;

            // With all three filters off, FilteredResources becomes the top-level resources in
            // their order.
            if (_nameFilter == null && _divisionFilter == null && _positionFilter == null)
            {
                FilteredResources.Clear();
                foreach (var resourceViewModel in Resources)
                {
                    FilteredResources.Add(resourceViewModel);
                }

                return;
            }

            // Lowercasing both sides makes the match case-insensitive. An empty NameFilter matches
            // every resource with a non-null Name.
            var lowerName = _nameFilter?.ToLower();

            // Each condition passes when its filter is null. Example: DivisionFilter ["A"],
            // PositionFilter null and NameFilter "pe" keep a resource in department "A" named
            // "Petrov", and drop one named "Ivanov" or one in department "B".
            var filtered = from res in allResourceViewModels
                           where _divisionFilter == null || _divisionFilter.Contains(res.Resource.Department)
                           where _positionFilter == null || _positionFilter.Contains(res.Resource.Description)
                           where lowerName == null || (res.Resource.Name != null && res.Resource.Name.ToLower().Contains(lowerName))
                           select res;

            FilteredResources.Clear();
            foreach (var resourceViewModel in filtered)
            {
                var resource = resourceViewModel.Resource;
                // When a group is added, AddFilteredResourceIds records its ID and those of all
                // its descendants, so a matching descendant met later in the list is not shown a
                // second time beside its group.
                if (_filteredResourceIds.Contains(resource.ResourceId))
                {
                    continue;
                }

                FilteredResources.Add(resourceViewModel);
                AddFilteredResourceIds(resource);
            }

            // The ID set is only scratch space for one pass and is emptied so the next pass starts
            // fresh.
            _filteredResourceIds.Clear();
        }

        /// <summary>
        /// Фильтрует ресурсы по имени.
        /// </summary>
        private void OnApplyEmployeeFilter()
        {
            // Pruning below works on the results of Clone() for each top-level resource, not on
            // the entries in Resources themselves.
            FilteredResources.Clear();
            foreach (var resourceViewModel in Resources)
            {
                FilteredResources.Add(resourceViewModel.Clone() as ResourceViewModel);
            }
            _nameFilter = string.Empty;

            // An empty employee name, or all three filters null, leaves the full list of clones in
            // place. Clear and Add have already notified through the collection.
            if ((_employeeNameFilter == null && _divisionFilter == null && _positionFilter == null) || _employeeNameFilter == string.Empty)
            {
                return;
            }

            var lowerName = _employeeNameFilter?.ToLower();

            // DeleteUnsiutableResources returns a new collection, so the property is replaced and
            // PropertyChanged is raised for it.
            FilteredResources = DeleteUnsiutableResources(FilteredResources, lowerName);
            OnPropertyChanged(nameof(FilteredResources));
        }

        private ObservableCollection<ResourceViewModel> DeleteUnsiutableResources(ObservableCollection<ResourceViewModel> resources, string searchName)
        {
            // Children are pruned before the parent is tested, so a parent's HasChild is read
            // after its own list was cut down. Entries with HasChild stay, and leaves stay only
            // when their Name contains searchName, which the caller has already lowercased.
            // Example: a group holding "Ivanov" and "Petrov" with search "iv" keeps the group with
            // only "Ivanov".
            foreach (var resource in resources)
            {
                if (resource.HasChild)
                {
                    resource.ResourceViewModels = DeleteUnsiutableResources(resource.ResourceViewModels, searchName);
                }
            }

            return new ObservableCollection<ResourceViewModel>(resources.ToList().Where(resource => resource.HasChild || (resource.Resource.Name != null && resource.Resource.Name.ToLower().Contains(searchName))).ToList());
        }

        private void AddFilteredResourceIds(Resource resource)
        {
            // Recurses through Resource.Resources only for groups, so for a group every nested
            // resource ID ends up in the set, and for a non-group only its own ID.
            _filteredResourceIds.Add(resource.ResourceId);

            if (!resource.IsGroup)
            {
                return;
            }

            foreach (var childResource in resource.Resources)
            {
                AddFilteredResourceIds(childResource);
            }
        }

        /// <summary>
        /// Метод удаляет первые два элемента из списка отфильтрованных ресурсов.
        /// </summary>
        public void Test()
        {
            // Removes each top-level resource from FilteredResources, then appends all but the
            // first two of Resources in their order.
            foreach (var resource in Resources)
            {
                FilteredResources.Remove(resource);
            }

            foreach (var resource in Resources.Skip(2))
            {
                FilteredResources.Add(resource);
            }
        }

        /// <summary>
        /// Инициализирует структуру, описывающую группы ресурсов.
        /// </summary>
        protected void GroupInit()
        {
            // Null departments become empty strings on the shared Resource models, so GroupBy puts
            // them in one group and a DivisionFilter containing "" matches them.
            foreach (var resourceViewModel in Resources)
            {
                if (resourceViewModel.Resource.Department == null)
                {
                    resourceViewModel.Resource.Department = string.Empty;
                }
            }

            // Makes one GroupViewModel per distinct department, in order of first appearance:
            // departments "A", null, "A" give group "A" with two resources and group "" with one.
            Groups =
                new ObservableCollection<GroupViewModel>(Resources.GroupBy(v => v.Resource.Department).Select(gr => new GroupViewModel(gr)));
        }

        /// <summary>
        /// Инициализоция фильтра.
        /// </summary>
        protected void FilterInit()
        {
            // Must run before any setter that calls OnApplyFilter, since that method clears
            // FilteredResources; the protected constructor does not call it.
            FilteredResources = new ObservableCollection<ResourceViewModel>();
            _divisionFilter = null;
            _positionFilter = null;
            _filteredResourceIds = new HashSet<ResourceId>();
            OnApplyFilter();
        }

        /// <summary>
        /// Заполняем список ресурсами не считая создание.
        /// </summary>
        /// <param name="projects">Список проектов.</param>
        /// <param name="token">Токен синхронизации потоков.</param>
        protected async Task FillResourceListAsync(IEnumerable<ShortPlanViewModel> projects, CancellationToken token)
        {
            // Walks the plans in order and matches resources by ID against Resources, so usages of
            // resources missing from the pool are dropped.
            foreach (var project in projects)
            {
                if (project == null)
                {
                    continue;
                }

                // Skips the plan unless it is counted in resource load or is an opened template.
                // Cancellation is checked even for skipped plans.
                if (!project.IsCountingInResourseLoad && (!project.IsTemplate || !project.IsOpened))
                {
                    token.ThrowIfCancellationRequested();
                    continue;
                }

                // Tasks are loaded asynchronously here, whereas FillResourceTasks reads
                // project.TaskItems directly.
                var taskItems = await project.GetTaskItemsAsync();

                foreach (var projectTask in taskItems)
                {
                    // Tasks with no resource string contribute nothing.
                    if (string.IsNullOrEmpty(projectTask.Resources))
                    {
                        token.ThrowIfCancellationRequested();
                        continue;
                    }

                    IDictionary<ResourceId, decimal> resourcesUsage;
                    try
                    {
                        resourcesUsage = Helper.ResourcesUsageList(projectTask.Resources);
                    }
                    catch (Exception ex)
                    {
                        // A parse error stops the whole fill. It is rethrown with a localized
                        // message formatted with the raw resource string, the plan name and the
                        // task name, and the original exception stays as InnerException.
                        throw new Exception(
                            string.Format(
                                ResourceHelper.PlanToProject(
                                    Ru.SYRELIN.Localization.Properties.Resources.ResourcesUsageListException,
                                    Ru.SYRELIN.Localization.Properties.Resources.ResourcesUsageListExceptionNetwork),
                                projectTask.Resources,
                                project.PlanName,
                                projectTask.TaskName),
                            ex);
                    }

                    foreach (var usage in resourcesUsage)
                    {
                        var resource = Resources.FindResource(usage.Key);
                        if (resource != null)
                        {
                            // Adds one entry per task and resource, carrying the task's calendar,
                            // this resource's usage amount and the plan name. Example: a task
                            // string giving resource R a usage of 0.5 adds an entry with
                            // ResourceUse 0.5 to R's Tasks.
                            var resourceTask = new ResourceWorkViewModel(projectTask, projectTask.Calendare)
                            {
                                ResourceUse = usage.Value,
                                Plan = project.PlanName
                            };
                            resource.Tasks.Add(resourceTask);
                        }

                        // Cancellation is checked after every usage, task and plan, so a cancelled
                        // fill stops with some resources already holding their entries.
                        token.ThrowIfCancellationRequested();
                    }

                    token.ThrowIfCancellationRequested();
                }

                token.ThrowIfCancellationRequested();
            }
        }

        private void FillResourceTasks(ResourceViewModel resource)
        {
            // Uses the plans stored at construction and the same inclusion rule as
            // FillResourceListAsync, but for one resource only.
            foreach (var project in _projects)
            {
                if (project == null || !(project.IsCountingInResourseLoad || project.IsTemplate && project.IsOpened))
                {
                    continue;
                }

                foreach (var task in project.TaskItems)
                {
                    // Tasks are narrowed by equality of task.Resource with this resource's model
                    // before their resource string is parsed.
                    if (string.IsNullOrEmpty(task.Resources) || !task.Resource.Equals(resource.Resource))
                    {
                        continue;
                    }

                    IDictionary<ResourceId, decimal> resourcesUsage;
                    try
                    {
                        resourcesUsage = Helper.ResourcesUsageList(task.Resources);
                    }
                    catch (Exception ex)
                    {
                        // Wraps the error the same way as FillResourceListAsync, so adding a
                        // resource fails on a malformed resource string in any matching task.
                        throw new Exception(
                            string.Format(
                                ResourceHelper.PlanToProject(
                                    Ru.SYRELIN.Localization.Properties.Resources.ResourcesUsageListException,
                                    Ru.SYRELIN.Localization.Properties.Resources.ResourcesUsageListExceptionNetwork),
                                task.Resources,
                                project.PlanName,
                                task.TaskName),
                            ex);
                    }

                    // Only the usage entries of a matching task whose key is this resource are
                    // added to it.
                    foreach (var usage in resourcesUsage)
                    {
                        if (!usage.Key.Equals(resource.Resource.ResourceId))
                        {
                            continue;
                        }

                        var resourceTask = new ResourceWorkViewModel(task, task.Calendare)
                        {
                            ResourceUse = usage.Value,
                            Plan = project.PlanName
                        };

                        resource.Tasks.Add(resourceTask);
                    }
                }
            }
        }

        /// <summary>
        /// Describes a dependency between two resource work entries together with its Gantt
        /// dependency type, and renders it as a localized sentence naming both works.
        /// </summary>
        public class DependencyInfo
        {
            public DependencyInfo()
            {
                // Sets the enum's default value explicitly, the same value the property would hold
                // without this line.
                DependencyType = default(MelleRa.Windows.Controls.Gantt.DependencyType);
            }

            public ResourceWorkViewModel StartTask { get; set; }

            public ResourceWorkViewModel EndTask { get; set; }

            public MelleRa.Windows.Controls.Gantt.DependencyType DependencyType { get; set; }

            public override string ToString()
            {
                // StartTask and EndTask must both be set before this is called, since their Name
                // is read.
                return string.Format(Ru.SYRELIN.Localization.Properties.Resources.WorkPrecededOtherWork, StartTask.Name, EndTask.Name);
            }
        }
    }
}

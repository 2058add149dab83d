using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Microsoft.Extensions.DependencyInjection;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotICE.Common.Dialogs;
using Elvedex.SYRELIN.PilotIce.Migrations;
using Elvedex.SYRELIN.PilotIce.Services;
using IDataObject = Ascon.Pilot.SDK.IDataObject;

namespace Elvedex.SYRELIN.PilotICE.Common.Plugins
{
    /// <summary>
    /// Base of the task-journal menus that the plug-ins export for the task list and the linked tasks:
    /// for one selected task it offers the SYRELIN journal of that task and opens it in
    /// <see cref="TaskJournalDialog"/>. Derived menus add their own items in <see cref="Build(IMenuBuilder)"/>
    /// and answer them in <see cref="OnMenuItemClickAsync"/>.
    /// </summary>
    public abstract class PluginTaskJournalMenu : IMenu<TasksViewContext2>, IMenu<LinkedTasksContext2>
    {
        private const string OpenJournalItem = "SYRELINTaslJournal";

        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IPilotDialogService _dialogService;
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;
        private readonly ISearchService _searchService;
        private readonly IFileProvider _fileProvider;

        protected readonly ITabServiceProvider _tabServiceProvider;

        protected PluginTaskJournalMenu(IObjectsRepository repository, IObjectModifier modifier,
            ITabServiceProvider tabServiceProvider, IEventAggregator eventAggregator,
            IPilotDialogService dialogService, ITaskModifier taskModifier, ILicenseManager licenseManager,
            ISearchService searchService, IFileProvider fileProvider)
        {
            _repository = repository;
            _modifier = modifier;
            _tabServiceProvider = tabServiceProvider;
            _dialogService = dialogService;
            _taskModifier = taskModifier;
            _licenseManager = licenseManager;
            _searchService = searchService;
            _fileProvider = fileProvider;
        }

        /// <summary>
        /// The SYRELIN services, set by the first successful <see cref="InitPluginAsync"/>.
        /// </summary>
        protected IServiceProvider Services { get; private set; }

        public void Build(IMenuBuilder builder, TasksViewContext2 context)
        {
            BuildForSelection(builder, context.SelectedTasks);
        }

        public void Build(IMenuBuilder builder, LinkedTasksContext2 context)
        {
            BuildForSelection(builder, context.SelectedTasks);
        }

        public void OnMenuItemClick(string name, TasksViewContext2 context)
        {
            OnMenuItemClickForSelection(name, context.SelectedTasks);
        }

        public void OnMenuItemClick(string name, LinkedTasksContext2 context)
        {
            OnMenuItemClickForSelection(name, context.SelectedTasks);
        }

        /// <summary>
        /// Adds the journal item, once, whichever of the menus builds first.
        /// </summary>
        protected virtual void Build(IMenuBuilder builder)
        {
            if (!builder.ItemNames.Contains(OpenJournalItem))
            {
                builder.AddItem(OpenJournalItem, 0).WithHeader(Resources.TaskJournal);
            }
        }

        /// <summary>
        /// Opens the journal of <paramref name="task"/> and saves it when the dialog is confirmed.
        /// </summary>
        protected virtual async Task OnMenuItemClickAsync(string itemName, IDataObject task)
        {
            if (itemName != OpenJournalItem || task == null)
            {
                return;
            }

            if (!await InitPluginAsync())
            {
                return;
            }

            var taskId = new Id(task.Id);
            var taskInfo = await Services.GetTaskService().GetTaskInfoAsync(taskId);
            // A task that SYRELIN does not know has no journal.
            if (taskInfo == null)
            {
                return;
            }

            var dataSource = Services.GetTaskJournalDataSource();
            var taskJournal = await dataSource.GetTaskJournalAsync(taskId, CancellationToken.None) ?? new TaskJournal();
            var viewModel = new TaskJournalDialogViewModel(taskInfo.Subject, taskJournal, ResourceCache.CurrentUserInfo, taskInfo);
            viewModel.TaskJournalViewModel.InitRecordsCreatorNames();

            if (Helper.LaunchDialog(new TaskJournalDialog(viewModel)) == true)
            {
                await SaveTaskJournalAsync(dataSource, taskInfo, viewModel);
            }
        }

        /// <summary>
        /// Rows added in the dialog know no task: every record is stamped with the task and plan, as
        /// the work dialog's save does, so that the journal of the task reads them back.
        /// </summary>
        private static Task SaveTaskJournalAsync(ITaskJournalDataSource dataSource, TaskInfo taskInfo, TaskJournalDialogViewModel viewModel)
        {
            var taskJournal = viewModel.TaskJournalViewModel.GetTaskJournalForSave();
            foreach (var record in taskJournal.TaskJournalRecords)
            {
                record.TaskId = taskInfo.Id;
                record.PlanId = taskInfo.PlanId;
            }
            return dataSource.SaveTaskJournalToDataBaseAsync(taskInfo.Id, taskJournal);
        }

        /// <summary>
        /// Builds the services on the first call, as the plug-in tabs do: the Pilot services, the data
        /// version check, then the SYRELIN services. False when they can't be used now.
        /// </summary>
        protected async Task<bool> InitPluginAsync()
        {
            if (Services != null)
            {
                return true;
            }

            var serviceCollection = await PilotIceServiceInitializer.InitPilotServicesAsync(_repository, _modifier,
                _dialogService, _taskModifier, _licenseManager, _tabServiceProvider, _searchService, _fileProvider, false);
            // Null while another plug-in is building the services.
            if (serviceCollection == null)
            {
                return false;
            }

            var serviceProvider = serviceCollection.BuildServiceProvider();
            var migrator = await PilotMigrator.CreateAsync(serviceProvider.GetAsconApi(),
                serviceProvider.GetService<IPluginDataVersionService>());
            if (migrator.NeedUpdate)
            {
                MessageBox.Show(Resources.DbVersionLess, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            Services = await PilotIceServiceInitializer.InitSyrelinServicesAsync(serviceCollection);
            return true;
        }

        /// <summary>
        /// The journal belongs to one task, so the items are offered only for a single selection.
        /// </summary>
        private void BuildForSelection(IMenuBuilder builder, IEnumerable<IDataObject> selectedTasks)
        {
            if (selectedTasks.Count() != 1)
            {
                return;
            }

            Build(builder);
        }

        /// <summary>
        /// Async void, called by the host: every failure is reported here.
        /// </summary>
        private async void OnMenuItemClickForSelection(string name, IEnumerable<IDataObject> selectedTasks)
        {
            try
            {
                var tasks = selectedTasks.ToList();
                await OnMenuItemClickAsync(name, tasks.Count == 1 ? tasks[0] : null);
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
            }
        }
    }
}

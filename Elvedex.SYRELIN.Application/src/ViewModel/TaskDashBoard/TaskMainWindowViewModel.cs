/*
 * Hosts a tabbed task area in which one frame object holds the active content view model:
 * dashboard, reporting or timesheet. Callers go through CreateAsync, which builds the instance and
 * then the first dashboard model, so the frame is set before it is used. Each tab command wraps an
 * async handler. The handler marks the view busy, disposes the frame if it is disposable, awaits a
 * new content model and puts it in the frame. Busy changes show or hide the shared progress bar
 * and make every tab re-check whether it can run. A tab can run only while its model type is not
 * already shown.
 */
using System;
using System.Threading.Tasks;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.View.TaskDashBoard;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard
{
    public class TaskMainWindowViewModel : NavigationTargetViewModel, IDisposable
    {
        /// <summary>
        /// Every use casts this directly to TaskMainWindowFrame, so assigning any other non-null
        /// type would make those casts throw.
        /// </summary>
        public object FrameModel { get; set; }
        public List<TabNavigationViewModel> TabCommands { get; private set; }
        public IProgressBar ProgressBar { get; private set; }

        /// <summary>
        /// Creates every tab command; Dispose asks it to dispose them all.
        /// </summary>
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();

        private CommandViewModel _tabDashBoardCommand;
        public CommandViewModel TabDashBoardCommand
        {
            get
            {
                if (_tabDashBoardCommand != null)
                {
                    return _tabDashBoardCommand;
                }
                // Built on first access and cached; InitTabCommands triggers this during
                // construction. The predicate reads CanDashBoardTabSelect on each query, so the
                // result changes once RaiseCanExecuteChanged is called.
                _tabDashBoardCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnDashBoardTabSelectAsync,  
                    o => CanDashBoardTabSelect, GetType().FullName, nameof(TabDashBoardCommand)), Resources.DashBoard);
                return _tabDashBoardCommand;
            }
        }

        private CommandViewModel _tabReportingCommand;
        public CommandViewModel TabReportingCommand
        {
            get
            {
                if (_tabReportingCommand != null)
                {
                    return _tabReportingCommand;
                }
                _tabReportingCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnReportingTabSelectAsync,  
                    o => CanReportingTabSelect, GetType().FullName, nameof(TabReportingCommand)), Resources.Timesheet);
                return _tabReportingCommand;
            }
        }

        private CommandViewModel _tabTimesheetCommand;
        public CommandViewModel TabTimesheetCommand
        {
            get
            {
                if (_tabTimesheetCommand != null)
                {
                    return _tabTimesheetCommand;
                }
                _tabTimesheetCommand = new CommandViewModel(_commandsFactory.CreateAsyncRelayCommand(OnTimesheetTabSelectAsync, o => CanTimesheetTabSelect,
                    GetType().FullName, nameof(TabTimesheetCommand)), Resources.Reporting);
                return _tabTimesheetCommand;
            }
        }

        private bool _canOpenTimesheets;

        private bool _isBusy;

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                if (_isBusy)
                {
                    ProgressBar?.ShowProgressBar(null);
                }
                else
                {
                    ProgressBar?.HideProgressBar();
                }
                // The Can* predicates do not read IsBusy; raising here lets each tab re-check
                // against the model now in the frame.
                RaiseAllCommands();
            }
        }

        public void SetProgressBar(IProgressBar progressBar)
        {
            ProgressBar = progressBar;
            // Only a dashboard model receives the progress bar here; if FrameModel is null, or
            // holds another model type, only this view model stores it.
            var model = ((TaskMainWindowFrame)FrameModel)?.Model as TaskDashBoardViewModel;
            if (model != null)
            {
                model.ProgressBar = progressBar;
            }
        }
        /// <summary>
        /// Private so that construction goes through CreateAsync. FrameModel is still null here, so
        /// each Can* property yields true: null?.Model is null, the type test is false, and the
        /// negation is true.
        /// </summary>
        private TaskMainWindowViewModel(NavigationType navigationType, IServiceProvider services) : base(navigationType, services)
        {
            InitTabCommands();
        }

        public static async Task<TaskMainWindowViewModel> CreateAsync(NavigationType navigationType, IServiceProvider services)
        {
            var viewModel = new TaskMainWindowViewModel(navigationType, services);
            var taskDashBoardViewModel = await TaskDashBoardViewModel.CreateAsync(navigationType, services);
            viewModel.FrameModel = new TaskMainWindowFrame(taskDashBoardViewModel);
            return viewModel;
        }
        private void RaiseAllCommands()
        {
            foreach (var command in TabCommands)
            {
                command?.RaiseCanExecuteChanged();
            }
        }
        private void InitTabCommands()
        {
            // Read once, at construction; a later permission change does not add or remove the
            // timesheet tab.
            _canOpenTimesheets = ResourceCache.CurrentUserInfo.GetPermission<EffortReportsPermission>().CanReadEffortReports;
            // Dashboard and reporting are always listed, so the list holds two entries, or three
            // with the permission.
            TabCommands = new List<TabNavigationViewModel>
            {
                new TabNavigationViewModel(true, TabDashBoardCommand),
                new TabNavigationViewModel(false, TabReportingCommand)
            };
            if (_canOpenTimesheets)
            {
                TabCommands.Add(new TabNavigationViewModel(false, TabTimesheetCommand));
            }
        }
        private async Task OnDashBoardTabSelectAsync(object o)
        {
            try
            {
                // The finally block resets IsBusy even if creating the model throws, so the
                // progress bar is hidden again.
                IsBusy = true;
                (FrameModel as IDisposable)?.Dispose();
                var newModel = await TaskDashBoardViewModel.CreateAsync(NavigationType, Services);
                // Passes on the current progress bar, as SetProgressBar does for the dashboard;
                // the reporting and timesheet handlers do not.
                newModel.ProgressBar = ProgressBar;
                ((TaskMainWindowFrame)FrameModel).Model = newModel;
            }
            finally
            {
                IsBusy = false;
            }
        }
        
        private async Task OnReportingTabSelectAsync(object o)
        {
            try
            {
                IsBusy = true;
                (FrameModel as IDisposable)?.Dispose();
                var newModel = await ReportingViewModel.CreateAsync(Services);
                ((TaskMainWindowFrame)FrameModel).Model = newModel;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnTimesheetTabSelectAsync(object o)
        {
            try
            {
                IsBusy = true;
                (FrameModel as IDisposable)?.Dispose();
                var newModel = await TimeSheetViewModel.CreateAsync(Services);
                ((TaskMainWindowFrame)FrameModel).Model = newModel;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// With a ReportingViewModel shown, the type test is false and this returns true; with a
        /// dashboard shown, it returns false.
        /// </summary>
        public bool CanDashBoardTabSelect => !(((TaskMainWindowFrame)FrameModel)?.Model is TaskDashBoardViewModel);

        public bool CanReportingTabSelect => !(((TaskMainWindowFrame)FrameModel)?.Model is ReportingViewModel);

        public bool CanTimesheetTabSelect => !(((TaskMainWindowFrame)FrameModel)?.Model is TimeSheetViewModel);

        public void Dispose()
        {
            (FrameModel as IDisposable)?.Dispose();
            // Disposes the current frame first, then every command the factory created.
            _commandsFactory.DisposeCommands();
        }
    }
}

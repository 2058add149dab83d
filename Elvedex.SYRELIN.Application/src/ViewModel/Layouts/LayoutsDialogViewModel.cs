/*
 * Keeps the saved column layouts of one layout type and runs the add, save, apply and delete
 * commands against ILayoutService. Each command's CanExecute depends on IsBusy and on the
 * selection, and RaiseCommands re-queries all four whenever either one changes. Service work goes
 * through RunBusyAsync, which holds IsBusy for the whole call and reports exceptions through
 * ErrorHandler instead of letting them escape. The view does the actual filtering and grid
 * selection: it is told through FilterLayouts and NeedSelectLayout. The constructor leaves the
 * list empty, so RefreshLayoutsAsync must run before the dialog shows anything.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models.Layouts;
using Elvedex.SYRELIN.WpfTools.Commands;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.Layouts
{
    /// <summary>
    /// Column layouts of one view (plan or plan list): the default layout, the user's local ones
    /// and the global ones. A layout is added from the current settings, saved over with them,
    /// applied to them or deleted, always through the layout service; after applying, the view
    /// restores its grids through the given callback.
    /// </summary>
    public class LayoutsDialogViewModel : BaseViewModel
    {
        /// <summary>
        /// All reading and writing of layouts goes through this service; the view models only
        /// mirror what it returns.
        /// </summary>
        private readonly ILayoutService _layoutService;
        private readonly LayoutType _layoutType;
        /// <summary>
        /// May be null, in which case applying a layout only calls the service.
        /// </summary>
        private readonly Func<Task> _onLayoutApplied;
        /// <summary>
        /// Owns the four commands created in the constructor.
        /// </summary>
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        private LayoutViewModel _selectedLayout;
        private string _filterText;
        private bool _isBusy;

        public LayoutsDialogViewModel(ILayoutService layoutService, LayoutType layoutType, Func<Task> onLayoutApplied)
        {
            _layoutService = layoutService;
            _layoutType = layoutType;
            _onLayoutApplied = onLayoutApplied;
            Layouts = new ObservableCollection<LayoutViewModel>();
            // Adding needs only an idle dialog. The other three commands also need a selection,
            // and save and delete additionally refuse the default layout, so the default can be
            // applied but never overwritten or removed from here.
            AddLayoutCommand = _commandsFactory.CreateAsyncRelayCommand(o => AddLayoutAsync(), o => !IsBusy, GetType().FullName, nameof(AddLayoutCommand));
            SaveSelectedLayoutCommand = _commandsFactory.CreateAsyncRelayCommand(o => SaveSelectedLayoutAsync(), o => !IsBusy && SelectedLayout != null && !SelectedLayout.IsDefault, GetType().FullName, nameof(SaveSelectedLayoutCommand));
            ApplySelectedLayoutCommand = _commandsFactory.CreateAsyncRelayCommand(o => ApplySelectedLayoutAsync(), o => !IsBusy && SelectedLayout != null, GetType().FullName, nameof(ApplySelectedLayoutCommand));
            DeleteSelectedLayoutCommand = _commandsFactory.CreateAsyncRelayCommand(o => DeleteSelectedLayoutAsync(), o => !IsBusy && SelectedLayout != null && !SelectedLayout.IsDefault, GetType().FullName, nameof(DeleteSelectedLayoutCommand));
        }

        /// <summary>
        /// Raised on every FilterText assignment, even when the value is unchanged, and it carries
        /// the new text, which may be null.
        /// </summary>
        public event EventHandler<EventArg<string>> FilterLayouts;

        /// <summary>
        /// Raised only by SelectLayout, so the view's grid follows selections made by code; a plain
        /// assignment to SelectedLayout does not raise it.
        /// </summary>
        public event EventHandler<EventArg<LayoutViewModel>> NeedSelectLayout;

        public ObservableCollection<LayoutViewModel> Layouts { get; }

        public AsyncRelayCommand AddLayoutCommand { get; }

        public AsyncRelayCommand SaveSelectedLayoutCommand { get; }

        public AsyncRelayCommand ApplySelectedLayoutCommand { get; }

        public AsyncRelayCommand DeleteSelectedLayoutCommand { get; }

        public LayoutViewModel SelectedLayout
        {
            get => _selectedLayout;
            set
            {
                // Commands are re-queried right after the selection changes, because three of them
                // depend on it.
                _selectedLayout = value;
                OnPropertyChanged(nameof(SelectedLayout));
                RaiseCommands();
            }
        }

        public string FilterText
        {
            get => _filterText;
            set
            {
                _filterText = value;
                OnPropertyChanged(nameof(FilterText));
                // Filtering itself happens in the view's handler; the model's Layouts collection
                // is never filtered.
                FilterLayouts?.Invoke(this, new EventArg<string>(value));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
                // Every command checks IsBusy, so switching it on or off re-enables or disables
                // them all together.
                RaiseCommands();
            }
        }

        /// <summary>
        /// Reloads the list; the layout selected before stays selected when it is still there.
        /// With selectDefault the default layout is selected when nothing else is.
        /// </summary>
        public async Task RefreshLayoutsAsync(bool selectDefault = true)
        {
            // A layout is identified by its name together with IsLocal, so a local and a global
            // layout with the same name are told apart. Both values are captured before Clear
            // drops the old view models.
            var selectedName = SelectedLayout?.Name;
            var selectedIsLocal = SelectedLayout?.IsLocal;
            var layouts = await _layoutService.GetLayoutsAsync(_layoutType);
            // The list is rebuilt with new view models, so SelectedLayout still points at an old
            // object until SelectLayout below replaces it.
            Layouts.Clear();
            foreach (var layout in layouts)
            {
                Layouts.Add(new LayoutViewModel(layout));
            }

            // When nothing was selected, selectedIsLocal is null, and comparing a bool with a null
            // bool? is false. No layout matches, and the default rule below decides.
            var selected = Layouts.FirstOrDefault(l => l.Name == selectedName && l.IsLocal == selectedIsLocal);
            if (selected == null && selectDefault)
            {
                selected = Layouts.FirstOrDefault(l => l.IsDefault);
            }
            // May pass null, clearing the selection: this happens when the old layout is gone and
            // selectDefault is false, or when the service returns no default layout.
            SelectLayout(selected);
        }

        private async Task AddLayoutAsync()
        {
            // The dialog receives two separate name lists: the existing global layouts (the
            // default excluded) and the local ones.
            var dialog = new LayoutSaveAsDialog(
                Layouts.Where(l => !l.IsLocal && !l.IsDefault).Select(l => l.Name),
                Layouts.Where(l => l.IsLocal).Select(l => l.Name))
            {
                Title = Resources.LayoutAddTitle
            };
            // LaunchDialog returns a nullable result, so both false and null (dialog closed) leave
            // the list unchanged.
            if (Helper.LaunchDialog(dialog) != true)
            {
                return;
            }

            await RunBusyAsync(async () =>
            {
                // The new layout is appended to the list instead of reloading it, and it is
                // selected through SelectLayout so the view's grid moves to it as well. If
                // creation throws, nothing is added.
                var layout = await _layoutService.CreateLayoutAsync(_layoutType, dialog.LayoutName, dialog.IsLocal);
                var layoutViewModel = new LayoutViewModel(layout);
                Layouts.Add(layoutViewModel);
                SelectLayout(layoutViewModel);
            });
        }

        private async Task SaveSelectedLayoutAsync()
        {
            // The layout is captured before the confirmation, so the save targets the layout that
            // was selected when the command ran.
            var layout = SelectedLayout;
            if (MessageBox.Show(Resources.LayoutSaveOverride, Resources.LayoutSave, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            await RunBusyAsync(async () =>
            {
                await _layoutService.UpdateLayoutAsync(layout.Model);
                // RaiseChanged re-announces only ModificationTime, so the row shows whatever time
                // the service left in the model.
                layout.RaiseChanged();
            });
        }

        private async Task ApplySelectedLayoutAsync()
        {
            // The layout is captured before any await, so a later selection change does not
            // redirect the call.
            var layout = SelectedLayout;
            await RunBusyAsync(async () =>
            {
                // The callback runs only after the service call succeeds; if the apply throws, the
                // view is not asked to restore its grids.
                await _layoutService.ApplyLayoutAsync(layout.Model);
                if (_onLayoutApplied != null)
                {
                    await _onLayoutApplied();
                }
            });
        }

        private async Task DeleteSelectedLayoutAsync()
        {
            var layout = SelectedLayout;
            // Local and global layouts get different confirmation texts; save and delete commands
            // are disabled for the default layout, so it never reaches here.
            var question = layout.IsLocal ? Resources.LayoutDeleteLocalConfirm : Resources.LayoutDeleteGlobalConfirm;
            if (MessageBox.Show(question, Resources.LayoutDelete, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            await RunBusyAsync(async () =>
            {
                // The service call comes first. If it throws, RunBusyAsync reports the error and
                // the row stays in the list.
                await _layoutService.DeleteLayoutAsync(layout.Model);
                Layouts.Remove(layout);
                // After a deletion the default layout is selected; this is null if the service
                // returned none.
                SelectLayout(Layouts.FirstOrDefault(l => l.IsDefault));
            });
        }

        /// <summary>
        /// The dialog cannot be closed while busy; errors are reported and end the busy state.
        /// </summary>
        private async Task RunBusyAsync(Func<Task> action)
        {
            // Setting IsBusy before the await makes all four commands report that they cannot
            // execute, so a second layout operation cannot start until this one ends.
            IsBusy = true;
            try
            {
                await action();
            }
            catch (Exception e)
            {
                // The exception is reported and swallowed, so the awaiting command method
                // completes normally and the finally below still clears IsBusy.
                ErrorHandler.HandleError(e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sets the property, which re-queries the commands, and also raises NeedSelectLayout so
        /// the view selects the same row; null clears both.
        /// </summary>
        private void SelectLayout(LayoutViewModel layout)
        {
            SelectedLayout = layout;
            NeedSelectLayout?.Invoke(this, new EventArg<LayoutViewModel>(layout));
        }

        private void RaiseCommands()
        {
            AddLayoutCommand?.RaiseCanExecuteChanged();
            SaveSelectedLayoutCommand?.RaiseCanExecuteChanged();
            ApplySelectedLayoutCommand?.RaiseCanExecuteChanged();
            DeleteSelectedLayoutCommand?.RaiseCanExecuteChanged();
        }
    }
}

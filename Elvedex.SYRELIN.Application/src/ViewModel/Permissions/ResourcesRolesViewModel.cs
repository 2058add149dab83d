/*
 * Drives a configurator screen that shows the resource tree with role assignments and lets an
 * employee be dismissed or restored. CreateAsync awaits RefreshPermissions and then
 * RefreshResourcesAsync, which loads the sorted non-default roles and one ResourceSheetViewModel
 * per root of the cached resource tree. Expand, collapse and filtering are only raised as events,
 * so the view does that work. Expanded state can be saved to and restored from a StringCollection
 * of "id,bool" pairs. Dismissing or restoring saves the whole global resource pool, logs a state
 * event and refreshes the command label.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel.ResourceSheet;
using Elvedex.SYRELIN.Application.ViewModel.Ribbon;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Log;
using Elvedex.SYRELIN.Data.Models.Log.EventTypes;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools.Commands;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.Common;
using Elvedex.SYRELIN.Common;

namespace Elvedex.SYRELIN.Application.ViewModel.Permissions
{
	public class ResourcesRolesViewModel : NavigationTargetViewModel, IDisposable
	{
		private readonly IUserService _userService;
		private readonly IEventLogService _eventLogService;
		/// <summary>
		/// Every command is created through this factory, so Dispose can release them all together
		/// with DisposeCommands.
		/// </summary>
		private readonly CommandsFactory _commandsFactory = new CommandsFactory();
		private readonly RelayCommand _collapseAllCommand;
		private readonly RelayCommand _expandAllCommand;

		private readonly AsyncRelayCommand _dismissCommand;

		private bool _isBusy;
		private string _resourceFilterString;
		private ObservableCollection<ResourceSheetViewModel> _resources;
		private ResourceSheetViewModel _selectedResource;

		private ObservableCollection<RoleViewModel> _availableRoles;

		public event EventHandler CollapseAllResources;
		public event EventHandler ExpandAllResources;
		public event EventHandler<EventArg<string>> FilterResources;

		public event EventHandler<EventArg<ResourceSheetViewModel>> DismissResource;

		public CommandViewModel DismissResourceCommandViewModel { get; }

		public string DismissResourceCommandDisplayName => SelectedResource?.IsDismissed ?? false
			? Ru.SYRELIN.Localization.Properties.Resources.CancelDismiss
			: Ru.SYRELIN.Localization.Properties.Resources.Dismiss;

		private ResourcesRolesViewModel(IServiceProvider services)
			: base(NavigationType.Configurator, services)
		{
			_userService = Services.GetService<IUserService>();
			_eventLogService = Services.GetService<IEventLogService>();

			ExpandCollapseGroup = new GroupViewModel();
			// Both the expand and collapse commands are disabled while IsBusy is set, and the
			// IsBusy setter re-raises CanExecuteChanged for them.
			_collapseAllCommand = _commandsFactory.CreateRelayCommand(
				param => CollapseAllResources?.Invoke(this, EventArgs.Empty),
				param => !IsBusy);
			ExpandCollapseGroup.Buttons.Add(new CommandViewModel(_collapseAllCommand, Ru.SYRELIN.Localization.Properties.Resources.CollapseAll, "MinimizeTasks", Ru.SYRELIN.Localization.Properties.Resources.CollapseAll));
			_expandAllCommand = _commandsFactory.CreateRelayCommand(
				param => ExpandAllResources?.Invoke(this, EventArgs.Empty),
				param => !IsBusy);
			ExpandCollapseGroup.Buttons.Add(new CommandViewModel(_expandAllCommand, Ru.SYRELIN.Localization.Properties.Resources.ExpandAll, "MaximizeTasks", Ru.SYRELIN.Localization.Properties.Resources.ExpandAll));

			_dismissCommand = _commandsFactory.CreateAsyncRelayCommand(
				OnDismissResource,
				CanDismissResource,
				nameof(ResourcesRolesViewModel),
				nameof(_dismissCommand),
				false);
			DismissResourceCommandViewModel = new CommandViewModel(_dismissCommand, Ru.SYRELIN.Localization.Properties.Resources.Remove, "Remove");

			Resources = new ObservableCollection<ResourceSheetViewModel>();
		}
		
		public GroupViewModel ExpandCollapseGroup { get; }

		public bool IsBusy
		{
			get => _isBusy;
			set
			{
				if (_isBusy == value)
					return;

				_isBusy = value;
				OnPropertyChanged(nameof(IsBusy));
				// Without these calls the ribbon buttons would keep the enabled state they had
				// before the busy flag changed.
				_collapseAllCommand.RaiseCanExecuteChanged();
				_expandAllCommand.RaiseCanExecuteChanged();
			}
		}

		public string ResourceFilterString
		{
			get => _resourceFilterString;
			set
			{
				if (_resourceFilterString == value)
					return;

				_resourceFilterString = value;
				OnPropertyChanged(nameof(ResourceFilterString));
				// Raised after the change notification and carries the new text, which may be
				// null. Subscribers do the actual filtering.
				FilterResources?.Invoke(this, new EventArg<string>(value));
			}
		}

		public ObservableCollection<ResourceSheetViewModel> Resources
		{
			get => _resources;
			private set
			{
				if (_resources == value)
					return;
				_resources = value;
				OnPropertyChanged(nameof(Resources));
			}
		}

		public ResourceSheetViewModel SelectedResource
		{
			get => _selectedResource;
			set
			{
				if (_selectedResource == value)
					return;
				_selectedResource = value;
				OnPropertyChanged(nameof(SelectedResource));
				// The label depends on the selection's IsDismissed, and the dismiss command's
				// CanExecute depends on the selection, so both are refreshed here.
				OnPropertyChanged(nameof(DismissResourceCommandDisplayName));
				_dismissCommand.RaiseCanExecuteChanged();
			}
		}

		public ObservableCollection<RoleViewModel> AvailableRoles
		{
			get => _availableRoles;
			private set
			{
				if (_availableRoles == value)
					return;
				_availableRoles = value;
				OnPropertyChanged(nameof(AvailableRoles));
			}
		}

		/// <summary>
		/// The constructor is private, so instances come only from here. Permissions are awaited
		/// before resources are loaded.
		/// </summary>
		public static async Task<ResourcesRolesViewModel> CreateAsync(IServiceProvider services)
		{
			var viewModel = new ResourcesRolesViewModel(services);
			await viewModel.RefreshPermissions();
			await viewModel.RefreshResourcesAsync();
			return viewModel;
		}

		public override Task OnNavigatedAsync()
		{
			return Task.Run(() => { });
		}

		public async Task RefreshResourcesAsync()
		{
			await BusyActionAsync(async () =>
			{
				// Default roles are excluded, and the rest are sorted by RoleViewModel's own
				// comparison before being exposed as a new collection.
				var availableRoles = (await _userService.GetRolesAsync())
					.Where(role => !role.IsDefaultRole)
					.Select(role => new RoleViewModel(_userService, role))
					.ToList();
				availableRoles.Sort();
				AvailableRoles = new ObservableCollection<RoleViewModel>(availableRoles);

				// The cache is refreshed first so that AllResourcesTree reflects current data.
				// Each root sheet is given the full set of assigned roles.
				await ResourceCache.RefreshResourcesAsync();
				var allAssignedRoles = await _userService.GetAssignedRolesAsync();
				var resources = ResourceCache.AllResourcesTree.Select(resource =>
					new ResourceSheetViewModel(Services, resource, allAssignedRoles));
				Resources = new ObservableCollection<ResourceSheetViewModel>(resources);
			});
		}

		/// <summary>
		/// Nulls the collections through their setters, so bindings receive change notifications.
		/// </summary>
		public void Dispose()
		{
			_commandsFactory.DisposeCommands();
			Resources = null;
			SelectedResource = null;
			AvailableRoles = null;
		}


		/// <summary>
		/// Walks the tree depth-first and appends "id,IsExpanded" for every non-employee node, for
		/// example "12,True". Employee nodes and anything under them are skipped. When no
		/// collection is passed, the walk starts from the root Resources.
		/// </summary>
		public void GetResourceExpandedCondition(StringCollection condition, ObservableCollection<ResourceSheetViewModel> resources = null)
		{
			if (resources == null)
			{
				resources = Resources;
			}
			foreach (var item in resources)
			{
				if (!item.IsEmployee)
				{
					condition.Add(Convert.ToString(item.ResourceId.Value) + "," + Convert.ToString(item.IsExpanded));
					GetResourceExpandedCondition(condition, item.Resources);
				}
			}
		}

		/// <summary>
		/// Reverses GetResourceExpandedCondition by parsing each "id,bool" entry into a dictionary
		/// and applying it over the tree. A malformed entry throws from Parse, and a repeated id
		/// throws from Dictionary.Add.
		/// </summary>
		public void SetExpanded(StringCollection pairs)
		{
			if (pairs == null)
			{
				return;
			}
			Dictionary<int, bool> dict = new Dictionary<int, bool>();
			foreach (var item in pairs)
			{
				var id = int.Parse(item.Split(',')[0]);
				var isExpanded = bool.Parse(item.Split(',')[1]);
				dict.Add(id, isExpanded);
			}
			SetExpandedForResources(dict);
		}

		/// <summary>
		/// Only nodes whose id is in the dictionary change. Ids with no matching node are ignored,
		/// and nodes absent from the dictionary keep their current state.
		/// </summary>
		private void SetExpandedForResources(Dictionary<int, bool> dict, ObservableCollection<ResourceSheetViewModel> resources = null)
		{
			if (resources == null)
			{
				resources = Resources;
			}
			foreach (var item in resources)
			{
				if (!item.IsEmployee)
				{
					if (dict.ContainsKey(item.ResourceId.Value))
					{
						item.IsExpanded = dict[item.ResourceId.Value];
					}
					SetExpandedForResources(dict, item.Resources);
				}
			}
		}

		/// <summary>
		/// Errors are reported through ErrorHandler and are not rethrown, so callers such as
		/// CreateAsync carry on. IsBusy is reset in finally whether the action succeeds or fails.
		/// </summary>
		private async Task BusyActionAsync(Func<Task> action)
		{
			try
			{
				IsBusy = true;
				await action();
			}
			catch (Exception e)
			{
				ErrorHandler.HandleError(Ru.SYRELIN.Localization.Properties.Resources.Error, e);
			}
			finally
			{
				IsBusy = false;
			}
		}

		private async Task OnDismissResource()
		{
			if (!CanDismissResource())
				return;

			// save previous date
			var isDismissed = SelectedResource.IsDismissed;
			var previousDismissDate = SelectedResource.DismissalDate;

			// A dismissed resource is restored directly through its model. Otherwise the
			// DismissResource subscribers perform the dismissal; if none are attached, the date
			// stays the same and the method returns below.
			if (isDismissed)
				// this call revert dismiss
				SelectedResource.Model.RestoreResource();
			else
				DismissResource?.Invoke(this, new EventArg<ResourceSheetViewModel>(SelectedResource));

			// if the date of dismiss has not changed, then do nothing
			if (previousDismissDate == SelectedResource.DismissalDate)
				return;

			// This point is reached only when the dismissal date has actually changed.
			try
			{
				IsBusy = true;

				//  clear colleciton of assigned roles in order to update tree of resources
				foreach (var role in SelectedResource.AssignedRoles.ToList())
					SelectedResource.AssignedRoles.Remove(role);
				// The whole pool is rebuilt from the current tree and saved, not just the selected
				// resource.
				await _userService.SaveGlobalResourcePoolAsync(GetGlobalResourcePool());

				var eventType = new ResourceStateEventType
				{
					ResourceId = SelectedResource.ResourceId,
					NewResourceState = SelectedResource.IsDismissed ? ResourceStateType.IsRestored : ResourceStateType.IsDismissed,
					NewResourceStateDate = SelectedResource.DismissalDate
				};
				await _eventLogService.LogEvent(eventType);

				SelectedResource.UpdateProperties();
				OnPropertyChanged(nameof(DismissResourceCommandDisplayName));
				_dismissCommand.RaiseCanExecuteChanged();
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Only an employee other than the current user can be dismissed or restored, and never
		/// while busy.
		/// </summary>
		private bool CanDismissResource()
		{
			return !IsBusy
			       && SelectedResource != null
			       && SelectedResource.IsEmployee
			       && SelectedResource.ResourceId != ResourceCache.CurrentUserId;
		}

		// Метод получения текущих параметров  ГПР
		public Dictionary<ResourceId, GlobalResourcePoolRecord> GetGlobalResourcePool()
		{
			var result = new Dictionary<ResourceId, GlobalResourcePoolRecord>();
			GetGlobalResourcePoolInner(result, Resources);
			return result;
		}

		// Рекурсивный метод для метода GetGlobalResourcePool
		private void GetGlobalResourcePoolInner(Dictionary<ResourceId, GlobalResourcePoolRecord> dict, ObservableCollection<ResourceSheetViewModel> resources)
		{
			foreach (var res in resources)
			{
				// Assignment by indexer rather than Add means a resource id that appears twice
				// keeps its last record instead of throwing. The key stays the ResourceId, while
				// the record stores its serialized form.
				dict[res.ResourceId] = new GlobalResourcePoolRecord
				{
					ResourceId = res.ResourceId.Serialize(),
					InPool = res.InPool,
					DismissalDate = res.DismissalDate
				};

				if (res.HasChild)
				{
					GetGlobalResourcePoolInner(dict, res.Resources);
				}
			}
		}
	}
}

/*
 * Turns a tree of Resource models (group companies, departments, positions, employees) into a
 * matching tree of bindable nodes. Each node keeps its Resources children, its calendar and its
 * assigned roles in step with its Model. The second constructor builds the whole subtree
 * recursively from a Resource tree and a per-resource role dictionary. After that, edits to the
 * Resources collection are copied into Model.Resources and children are renumbered. Edits to
 * AssignedRoles pass a cancelable check (a confirmation for groups, a block on removing admin
 * roles), are sent to IUserService for the node and its descendants, and are then repeated on the
 * children with IgnoreConfirmAssignmentCheck raised. InPool changes spread down to descendants and
 * up to ancestors, and SavePool writes those same nodes back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;
using Elvedex.SYRELIN.Common.Collections;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.Data.Models.Shedule;
using Elvedex.SYRELIN.DatabaseCache;
using Ru.SYRELIN.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourceSheet
{
	/// <summary>
	/// Модель данных для элемента таблицы
	/// </summary>	
	public class ResourceSheetViewModel : BaseViewModel, IDataErrorInfo
	{
		#region Поля и конструктор
		/// <summary>
		/// Set by the second constructor and by SetCalendar; a node made by the first constructor
		/// keeps it null until SetCalendar runs, so Calendar returns null there.
		/// </summary>
		private SheduleViewModel _shedule;
		private bool _isExpanded;
		private readonly IServiceProvider _services;
		private readonly IUserService _userService;
		private readonly IScheduleService _scheduleService;
		/// <summary>
		/// Null for a root node; the InPool setter, SavePool and
		/// SetUsedResourceInGlobalPoolForParentResource follow it upward to the root.
		/// </summary>
		private readonly ResourceSheetViewModel _parent;
		/// <summary>
		/// Replaced only through the AssignedRoles setter, which attaches the before-change and
		/// after-change handlers to each new instance.
		/// </summary>
		private CancelableObservableCollection<RoleViewModel> _assignedRoles;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="services"></param>
		/// <param name="resourceRole"></param>
		/// <param name="parent"></param>
		public ResourceSheetViewModel(IServiceProvider services, ResourceRole resourceRole, ResourceSheetViewModel parent = null)
		{
			_services = services;
			_userService = _services.GetService<IUserService>();
			_parent = parent;

			// Builds a blank resource of the requested role with an empty calendar and no
			// children; no roles are loaded, and AssignedRoles ends up as a plain unsorted
			// collection.
			Model = _services.GetService<IResourcesFactory>().CreateResource(resourceRole);

			Model.Calendar = new ResourceShedule();
			Resources = new ObservableCollection<ResourceSheetViewModel>();
			IsExpanded = resourceRole == ResourceRole.GroupCompany;
			Resources.CollectionChanged += ResourcesOnCollectionChanged;
			AssignedRoles = new CancelableObservableCollection<RoleViewModel>();
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="services"></param>
		/// <param name="model"></param>
		/// <param name="allAssignedRoles"></param>
		/// <param name="parent"></param>
		public ResourceSheetViewModel(IServiceProvider services, Resource model, IDictionary<ResourceId, List<Role>> allAssignedRoles, ResourceSheetViewModel parent = null)
		{
			_services = services;
			_userService = _services.GetService<IUserService>();
			_scheduleService = _services.GetService<IScheduleService>();
			_parent = parent;
			Model = model;
			var resources = new List<ResourceSheetViewModel>();

			// Children are built depth-first with this node as their parent and the same role
			// dictionary, so the full subtree exists before this constructor returns.
			if (model.HasChild)
			{
				foreach (Resource resource in model.Resources)
				{
					var resourceSheetViewModel = new ResourceSheetViewModel(_services, resource, allAssignedRoles, this);
					resources.Add(resourceSheetViewModel);

					// Once a child reports true, later children are not checked. An employee child
					// counts if it is the current user, and any other child counts if its own
					// subtree holds the current user, so the flag becomes true on every ancestor
					// of that employee.
					if (!HasCurrentUser)
					{
						HasCurrentUser = resourceSheetViewModel.IsEmployee
							? resourceSheetViewModel.IsCurrentUser
							: resourceSheetViewModel.HasCurrentUser;
					}
				}
			}

			// Wraps the model's calendar directly, without cloning it, unlike SetCalendar.
			_shedule = new SheduleViewModel(model.Calendar);
			// The collection is filled in one go from the list sorted by Order, and the handler is
			// attached afterwards. The initial children therefore raise no CollectionChanged, and
			// only later edits are copied into Model.Resources.
			Resources = new ObservableCollection<ResourceSheetViewModel>(resources.OrderBy(resource => resource.Order));
			Resources.CollectionChanged += ResourcesOnCollectionChanged;

			// Runs after Resources is filled because FindChief searches the child nodes.
			switch (RoleId)
			{
				case ResourceRole.GroupCompany:
					IsExpanded = true;
					break;
				case ResourceRole.Department:
					Chief = FindChief();
					break;
			}

			if (allAssignedRoles.ContainsKey(model.ResourceId))
			{
				List<RoleViewModel> assignedRoles = allAssignedRoles[model.ResourceId]
					.Select(role => new RoleViewModel(_userService, role))
					.ToList();

				// For an admin resource, any admin role from the dictionary is swapped for a fake
				// admin role with a new random id. OnBeforeAssignedRolesRemoving refuses to remove
				// a fake admin role from an employee.
				if (Model.IsAdmin)
				{
					RoleViewModel adminRole = assignedRoles.FirstOrDefault(role => role.IsAdminRole);

					if (adminRole != null)
					{
						assignedRoles.Remove(adminRole);
					}

					var fakeAdminRole = new Role(new Id(Guid.NewGuid()), RoleType.Admin)
					{
						IsFakeRole = true
					};

					var fakeAdminRoleViewModel = new RoleViewModel(_userService, fakeAdminRole);
					assignedRoles.Add(fakeAdminRoleViewModel);
				}

				// List.Sort with no comparer depends on RoleViewModel being comparable; the list
				// is sorted before the sorted collection receives it.
				assignedRoles.Sort();

				this.AssignedRoles = new SortedCancelableObservableCollection<RoleViewModel>(assignedRoles);
			}
			else if (Model.IsAdmin)
			{
				// An admin resource with no dictionary entry gets a fake admin role whose id is
				// built from Guid.Empty, not a random Guid.
				var fakeAdminRole = new Role(new Id(Guid.Empty), RoleType.Admin)
				{
					IsFakeRole = true,
					Name = "Fake Admin"
				};
				var fakeAdminRoleViewModel = new RoleViewModel(_userService, fakeAdminRole);

				AssignedRoles = new SortedCancelableObservableCollection<RoleViewModel>
				{
					fakeAdminRoleViewModel
				};
			}
			else
			{
				this.AssignedRoles = new SortedCancelableObservableCollection<RoleViewModel>();
			}
		}

		#endregion

		public Resource Model { get; set; }

		/// <summary>
		/// Compares with the primary resource id held in ResourceCache.CurrentUserInfo.
		/// </summary>
		public bool IsCurrentUser => Model.ResourceId == ResourceCache.CurrentUserInfo.PrimaryResourceId;

		/// <summary>
		/// Computed only in the second constructor and never updated when children change.
		/// </summary>
		public bool HasCurrentUser { get; set; }

		#region Reference properties
		/// <summary>
		/// Ресурс из глобального пула
		/// </summary>
		public bool InPool
		{
			get => Model.InPool;
			set
			{
				// Descendants are updated through their Model directly rather than through this
				// setter, so the change does not bounce back upward. Ancestors are adjusted
				// afterwards, and this node is notified last.
				Model.InPool = value;

				if (Resources != null)
				{
					SetUsedResourceInGlobalPoolForChilResources(Resources.ToList(), InPool);
				}

				if (_parent != null)
				{
					SetUsedResourceInGlobalPoolForParentResource(_parent, this.InPool);
				}

				OnPropertyChanged();
			}
		}


		/// <summary>
		/// Имя
		/// </summary>
		public string Name
		{
			get => Model.Name;
			set
			{
				Model.Name = value;
				OnPropertyChanged();

				// Renaming a department also sets Department on the whole subtree; renaming a
				// position sets Description on the whole subtree.
				if (RoleId == ResourceRole.Department)
				{
					Department = value;
				}
				else if (RoleId == ResourceRole.Position)
				{
					Description = value;
				}
			}
		}

		/// <summary>
		/// Extended name: original name + dismissing info if the employee was dismissed.
		/// The property just concatenates the original name with the another value
		/// (don't confuse with the original name!)
		/// </summary>
		public string ExtendedName => Name + (IsDismissed ? " (" + DismissingInfo + ")" : string.Empty);

		/// <summary>
		/// The readonly property just concatenate dismissing date. The format is "Уволен 20/02/2019"
		/// </summary>
		public string DismissingInfo => IsDismissed
			? $"{Ru.SYRELIN.Localization.Properties.Resources.Dismissed} {DismissalDate:d}"
			: null;

		/// <summary>
		/// Отдел
		/// </summary>
		public string Department
		{
			get => Model.GetDepartment();
			set
			{
				// Each child's Department setter repeats this loop, so the value reaches every
				// descendant. The guard tests Model.HasChild, but the loop runs over the child
				// nodes in Resources.
				Model.Department = value;

				if (Model.HasChild)
				{
					foreach (ResourceSheetViewModel resource in Resources)
					{
						resource.Department = value;
					}
				}

				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Должность
		/// </summary>
		public string Description
		{
			get => Model.GetDescription();
			set
			{
				Model.Description = value;

				if (Model.HasChild)
				{
					foreach (ResourceSheetViewModel resource in Resources)
					{
						resource.Description = value;
					}
				}

				OnPropertyChanged();
			}
		}

		public ResourceId ResourceId
		{
			get => Model.ResourceId;
			set
			{
				// Skipping an unchanged value avoids a needless PropertyChanged.
				if (value == Model.ResourceId)
				{ return; }

				Model.ResourceId = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Группа
		/// </summary>
		public ResourceRole RoleId => (ResourceRole)Model.RoleId;

		/// <summary>
		/// Флаг является сотрудник руководителем функционального отдела
		/// </summary>
		public bool IsChief
		{
			get => Model.IsChief;
			set
			{
				if (Model.IsChief == value)
				{ return; }

				Model.IsChief = value;
				OnPropertyChanged();
				// ImagePath for an employee depends on IsChief, so it is re-notified as well.
				OnPropertyChanged(nameof(ImagePath));
			}
		}

		/// <summary>
		/// Assigned only for departments in the second constructor; later changes to IsChief or to
		/// the children do not recompute it.
		/// </summary>
		public ResourceSheetViewModel Chief { get; set; }

		/// <summary>
		/// Depth-first, in the order of Resources: each child is tested first, then its whole
		/// subtree, before moving to the next sibling. Example: a department holding [position A
		/// with a non-chief employee X, chief employee Y] searches A and X, finds nothing, and
		/// returns Y. If no chief is found, the result is null.
		/// </summary>
		private ResourceSheetViewModel FindChief()
		{
			foreach (var resourceModel in Resources)
			{
				if (resourceModel.IsEmployee && resourceModel.IsChief)
				{
					return resourceModel;
				}
				else
				{
					ResourceSheetViewModel chiefResource = resourceModel.FindChief();
					if (chiefResource != null)
					{
						return chiefResource;
					}
				}
			}

			return null;
		}
		public ObservableCollection<ResourceSheetViewModel> Resources { get; set; }

		/// <summary>
		/// Counts child nodes, unlike Model.HasChild, which other members use.
		/// </summary>
		public bool HasChild => Resources.Count != 0;

		
		/// <summary>
		/// Внешний идентификатор родительского ресурса
		/// </summary>
		public ResourceId? ParentResourceId
		{
			get => this.Model.ParentResourceId;
			set => this.Model.ParentResourceId = value;
		}

		/// <summary>
		/// Часовая ставка
		/// </summary>
		public double? WageRate
		{
			get => new double?(this.Model.WageRate);
			set
			{
				// Null and negative values are stored as 0. Example: null → 0, -5 → 0, 12.5 →
				// 12.5. The getter always returns a value.
				this.Model.WageRate = value.HasValue
					? (value.GetValueOrDefault() < 0.0
						? 0.0
						: value.Value)
					: 0.0;
				this.OnPropertyChanged();
			}
		}

		/// <summary>
		/// Признак того, что сотрудник уволен. Т.е. считается, что он уволен, если дата увольнения установлена
		/// </summary>
		public bool IsDismissed => this.DismissalDate != DateTime.MinValue;

		/// <summary>
		/// Дата увольнения сотрудника. Если дата отлична от DateTime.MinValue, то сотрудник считается как уже уволенный
		/// </summary>
		public DateTime DismissalDate
		{
			get => this.Model.DismissalDate;
			// The model's DismissResource stores the date; DateTime.MinValue means the employee is
			// not dismissed.
			private set => this.Model.DismissResource(value);
		}

		/// <summary>
		/// One way to encapsulate dismissing of a resource. This method just calls inner private accessor with
		/// the type of the dismissal and updates all necessary properties of the object instance that shown
		/// in the UI
		/// </summary>
		/// <param name="dismissalDate"></param>
		public void DismissResource(DateTime dismissalDate)
		{
			// The notifications refresh the values derived from the date. After dismissal,
			// ExtendedName becomes the name followed by the localized dismissal text and the short
			// date in brackets.
			DismissalDate = dismissalDate;
			UpdateProperties();
		}

		/// <summary>
		/// Update all visible properties that should be updated in correspondence with the database.
		/// </summary>
		public void UpdateProperties()
		{
			// Raises notifications only and changes no data, so it can also be called after the
			// model was changed elsewhere.
			OnPropertyChanged(nameof(DismissalDate));
			OnPropertyChanged(nameof(IsDismissed));
			OnPropertyChanged(nameof(ExtendedName));
			OnPropertyChanged(nameof(DismissingInfo));
		}

		public bool IsEmployee => Model.IsEmployee;

		public bool IsGroup => Model.IsGroup;

		public SheduleViewModel Calendar
		{
			get => _shedule;
			// Assignments are ignored; the calendar changes only through SetCalendar, which raises
			// the notification itself.
			set { }

		}

		public CancelableObservableCollection<RoleViewModel> AssignedRoles
		{
			get => _assignedRoles;
			set
			{
				// Assigning the same instance again returns here, which keeps the handlers from
				// being attached twice. The setter raises no PropertyChanged.
				if (_assignedRoles == value)
				{ return; }

				_assignedRoles = value;
				_assignedRoles.BeforeCollectionChanging += AssignedRoles_OnBeforeCollectionChanging;
				_assignedRoles.CollectionChanged += AssignedRoles_OnCollectionChanged;
			}
		}

		public bool IsExpanded
		{
			get => _isExpanded;
			set
			{
				if (_isExpanded == value)
				{ return; }

				_isExpanded = value;
				OnPropertyChanged();
			}
		}

		public int Order
		{
			get => Model.Order;
			set
			{
				if (Model.Order == value)
				{ return; }

				Model.Order = value;
				OnPropertyChanged();
			}
		}

		#endregion

		/// <summary>
		/// Returns image resource keys by role; an employee who is chief gets "MainResource".
		/// </summary>
		public string ImagePath
		{
			get
			{
				switch (this.RoleId)
				{
					case ResourceRole.GroupCompany:
						return "AddCompany_no_plus";
					case ResourceRole.Department:
						return "AddDepartment_no_plus";
					case ResourceRole.Position:
						return "AddPost_no_plus";
					case ResourceRole.Resource:
						return Model.IsChief ? "MainResource" : "Resource";
					default:
						return "Resource";
				}
			}
		}

		/// <summary>
		/// set shedule for this resource
		/// </summary>
		/// <param name="shedule">shedule which need set for resource and her chield resources</param>
		/// <param name="parent">parent resource of current resource</param>
		public void SetCalendar(SheduleViewModel shedule, ResourceSheetViewModel parent = null)
		{
			if (shedule == null)
			{
				return;
			}

			// Chief settings stay with this node while the calendar itself is replaced; a node
			// that has no calendar yet starts with new settings.
			ChiefSettings chiefSettings = _shedule?.ChiefSettings ?? new ChiefSettings();

			// A clone of the incoming model, so each node owns its own ResourceShedule object.
			_shedule = new SheduleViewModel((ResourceShedule)shedule.Model.Clone())
			{
				ChiefSettings = chiefSettings
			};

			Model.Calendar = _shedule.Model;
			// The flag is false only when a parent is passed and the ids match. A call without a
			// parent always marks the calendar individual, which is why
			// ResourcesOnCollectionChanged clears the flag after calling this.
			Model.Calendar.IsIndividualCalendar = parent == null || Model.Calendar.Id != parent.Calendar.Id;
			OnPropertyChanged(() => Calendar);

			if (Resources == null || Resources.Count == 0)
			{
				return;
			}

			// Children that follow this node, or whose calendar id equals the new one, receive the
			// same incoming schedule with this node as parent. A child with its own distinct
			// individual calendar keeps it, and so does that child's subtree.
			foreach (ResourceSheetViewModel resourceSheet in this.Resources)
			{
				if (!resourceSheet.Calendar.IsIndividualCalendar || resourceSheet.Calendar.Id == _shedule.Id)
				{
					resourceSheet.SetCalendar(shedule, this);
				}
			}
		}

		#region Private methods

		/// <summary>
		/// Copies every change to the child nodes into Model.Resources at the same position.
		/// Replace and Reset get only the notification and the renumbering at the end.
		/// </summary>
		private void ResourcesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (ResourceSheetViewModel resource in e.NewItems)
					{
						this.Model.Resources.Insert(e.NewStartingIndex, resource.Model);

						// If shedule is individual for resource - add but not change the calendar; if shedule is not individual
						// for resource - change calendar and make it not individual in context of this resource.
						if (resource.Calendar.IsIndividualCalendar)
						{
							// An individual child keeps its calendar; the flag stays true only if
							// its id differs from this node's calendar id.
							resource.Calendar.IsIndividualCalendar = resource.Calendar.Id != this.Calendar.Id;
						}
						else
						{
							// A child that follows its parent takes this node's calendar.
							// SetCalendar without a parent marks it individual, so the flag is
							// cleared right afterwards.
							resource.SetCalendar(Calendar);
							resource.Calendar.IsIndividualCalendar = false;
						}

						// Under a group company nothing is inherited, under a department only
						// Department is, and under any other role both Department and Description
						// are. Example: an employee dropped under a position gets that position's
						// department and description.
						if (Model.RoleId != (int)ResourceRole.GroupCompany)
						{
							resource.Department = Model.GetDepartment();
							if (Model.RoleId != (int)ResourceRole.Department)
							{
								resource.Description = Model.GetDescription();
							}
						}
					}

					// Expanded so the new child shows in the tree.
					this.IsExpanded = true;
					break;
				case NotifyCollectionChangedAction.Move:
					foreach (ResourceSheetViewModel resource in e.NewItems)
					{
						// Removing and reinserting at the new index keeps Model.Resources in the
						// same order as the view.
						Model.Resources.Remove(resource.Model);
						Model.Resources.Insert(e.NewStartingIndex, resource.Model);

						// If shedule is individual for resource - add but not change the calendar; if shedule is not individual
						// for resource - change calendar and make it not individual in context of this resource.
						if (resource.Calendar.IsIndividualCalendar)
						{
							resource.Calendar.IsIndividualCalendar = resource.Calendar.Id != this.Calendar.Id;
						}
						else
						{
							resource.SetCalendar(Calendar);
							resource.Calendar.IsIndividualCalendar = false;
						}
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (ResourceSheetViewModel resource in e.OldItems)
					{
						// The model is removed by reference; the removed node itself is left
						// unchanged.
						this.Model.Resources.Remove(resource.Model);
					}
					break;
			}

			OnPropertyChanged(nameof(Resources));
			// Writes 0..n-1 into Order after every change. Example: removing the first of three
			// children turns orders 1 and 2 into 0 and 1; the Order setter skips values that did
			// not change.
			RedefineIndexes();
		}

		/// <summary>
		/// Only Add and Remove are checked; other actions go through without a check.
		/// </summary>
		private void AssignedRoles_OnBeforeCollectionChanging(object sender, CancelableCollectionChangeEventArgs args)
		{
			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					OnBeforeAssignedRolesAdding(args);
					break;
				case NotifyCollectionChangedAction.Remove:
					OnBeforeAssignedRolesRemoving(args);
					break;
			}
		}

		/// <summary>
		/// Raised by the parent while it repeats a role change on this child. It suppresses dialogs
		/// and service calls, but the admin-role cancellations in the employee branches still
		/// happen.
		/// </summary>
		private bool IgnoreConfirmAssignmentCheck { get; set; }

		private void OnBeforeAssignedRolesAdding(CancelableCollectionChangeEventArgs args)
		{
			List<RoleViewModel> addedRoles = args.NewItems.Cast<RoleViewModel>().ToList();

			// Only a group that has children asks for confirmation. Several role names are joined
			// with quote, comma, space, quote, so roles A and B become A", "B inside the message.
			if (IsGroup && HasChild && !IgnoreConfirmAssignmentCheck)
			{
				string confirmMessage;

				if (addedRoles.Count == 1)
				{
					confirmMessage = string.Format(Ru.SYRELIN.Localization.Properties.Resources.AssignRoleForGroupConfirm, addedRoles.First().Name, Name);
				}
				else
				{
					confirmMessage = string.Format(Ru.SYRELIN.Localization.Properties.Resources.AssignRolesForGroupConfirm, string.Join("\", \"", addedRoles.Select(role => role.Name)), Name);
				}

				MessageBoxResult confirmAssignmentResult = MessageBox.Show(confirmMessage,
					Ru.SYRELIN.Localization.Properties.Resources.Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question);

				// Anything other than Yes cancels the change before the collection is altered.
				if (confirmAssignmentResult != MessageBoxResult.Yes)
				{
					args.Cancel();
				}
			}
		}

		private void OnBeforeAssignedRolesRemoving(CancelableCollectionChangeEventArgs args)
		{
			List<RoleViewModel> removedRoles = args.OldItems.Cast<RoleViewModel>().ToList();

			// Groups ask for confirmation. The current user's own node may never lose an admin
			// role, and the message depends on whether that role is fake. Any other employee may
			// lose a real admin role but not a fake one.
			if (IsGroup && HasChild && !IgnoreConfirmAssignmentCheck)
			{
				string confirmationMessage;

				if (removedRoles.Count == 1)
				{
					confirmationMessage = string.Format(Ru.SYRELIN.Localization.Properties.Resources.UnassignRoleForGroupConfirm, removedRoles.First().Name, Name);
				}
				else
				{
					confirmationMessage = string.Format(Ru.SYRELIN.Localization.Properties.Resources.UnassignRolesForGroupConfirm, string.Join("\", \"", removedRoles.Select(role => role.Name)), this.Name);
				}

				MessageBoxResult confirmUnassignmentResult = MessageBox.Show(confirmationMessage,
					Ru.SYRELIN.Localization.Properties.Resources.Confirm, MessageBoxButton.YesNo, MessageBoxImage.Question);

				if (confirmUnassignmentResult != MessageBoxResult.Yes)
				{
					args.Cancel();
				}
			}
			else if (IsEmployee && IsCurrentUser)
			{
				RoleViewModel adminRoleViewModel = removedRoles.FirstOrDefault(role => role.IsAdminRole);

				if (adminRoleViewModel != null)
				{
					if (!IgnoreConfirmAssignmentCheck)
					{
						string messageText = adminRoleViewModel.Model.IsFakeRole
							? Ru.SYRELIN.Localization.Properties.Resources.CannotUnassignAdminRolePilotDatabase
							: Ru.SYRELIN.Localization.Properties.Resources.CannotUnassignAdminRoleMyself;

						MessageBox.Show(messageText, Ru.SYRELIN.Localization.Properties.Resources.Warning,
							MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}

					args.Cancel();
				}
			}
			else if (IsEmployee)
			{
				RoleViewModel adminRole = removedRoles.FirstOrDefault(role => role.IsAdminRole);
				if (adminRole != null && adminRole.Model.IsFakeRole)
				{
					if (!IgnoreConfirmAssignmentCheck)
					{
						MessageBox.Show(Ru.SYRELIN.Localization.Properties.Resources.CannotUnassignAdminRolePilotDatabase,
							Ru.SYRELIN.Localization.Properties.Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}

					args.Cancel();
				}
			}
		}

		private void AssignedRoles_OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			// Notifies on every change, before the handling specific to the action.
			OnPropertyChanged(nameof(AssignedRoles));

			switch (args.Action)
			{
				case NotifyCollectionChangedAction.Add:
					OnAssignedRolesAdded(args);
					break;
				case NotifyCollectionChangedAction.Remove:
					OnAssignedRolesRemoved(args);
					break;
			}
		}

		/// <summary>
		/// Event handler, hence async void. The roles are unassigned one at a time for this node
		/// and all its descendant ids. The children's collections are then updated under the flag,
		/// because the call above already covered their ids.
		/// </summary>
		private async void OnAssignedRolesRemoved(NotifyCollectionChangedEventArgs args)
		{
			var removedRoles = args.OldItems.Cast<RoleViewModel>().ToList();

			if (!IgnoreConfirmAssignmentCheck)
			{
				var thisAndChildResources = new List<ResourceId>();
				GetChildResourceIds(thisAndChildResources);

				foreach (RoleViewModel role in removedRoles)
				{
					await _userService.UnassignRoleAsync(role.Model, thisAndChildResources);
				}
			}

			if (!IsGroup)
			{ return; }

			foreach (ResourceSheetViewModel resource in Resources)
			{
				// Each child's own after-change handler still repeats the change on its children,
				// so the removal reaches the whole subtree while the flag stops repeated dialogs
				// and service calls.
				resource.IgnoreConfirmAssignmentCheck = true;

				foreach (RoleViewModel removedRole in removedRoles)
				{
					resource.AssignedRoles.Remove(removedRole);
				}

				resource.IgnoreConfirmAssignmentCheck = false;
			}
		}

		private async void OnAssignedRolesAdded(NotifyCollectionChangedEventArgs args)
		{
			// Same flow as removal: one service call per role for the whole subtree, then the
			// change is repeated on the child collections.
			var addedRoles = args.NewItems.Cast<RoleViewModel>().ToList();

			if (!IgnoreConfirmAssignmentCheck)
			{
				var thisAndChildResources = new List<ResourceId>();
				GetChildResourceIds(thisAndChildResources);

				foreach (RoleViewModel role in addedRoles)
				{
					await _userService.AssignRoleAsync(role.Model, thisAndChildResources);
				}
			}

			if (!IsGroup)
			{ return; }

			foreach (ResourceSheetViewModel resource in Resources)
			{
				resource.IgnoreConfirmAssignmentCheck = true;

				foreach (RoleViewModel newRole in addedRoles)
				{
					// The check keeps a role from being added twice; parent and children end up
					// sharing the same RoleViewModel instances.
					if (!resource.AssignedRoles.Contains(newRole))
					{
						resource.AssignedRoles.Add(newRole);
					}
				}

				resource.IgnoreConfirmAssignmentCheck = false;
			}
		}

		/// <summary>
		/// Adds this id and then, for groups only, the descendant ids in pre-order. Example:
		/// company → department → employees E1, E2 gives [company, department, E1, E2].
		/// </summary>
		private void GetChildResourceIds(ICollection<ResourceId> resourceIds)
		{
			resourceIds?.Add(this.ResourceId);
			if (!IsGroup)
			{ return; }

			foreach (ResourceSheetViewModel resource in Resources)
			{
				resource.GetChildResourceIds(resourceIds);
			}
		}

		#endregion

		/// <summary>
		/// Detaches the children handler and clears Resources and Model; the node must not be used
		/// afterwards.
		/// </summary>
		public void Dispose()
		{
			Resources.CollectionChanged -= ResourcesOnCollectionChanged;

			Resources = null;
			Model = null;
		}

		/// <summary>
		/// A node whose name is null or empty is skipped together with its whole subtree, because
		/// the recursion runs only past this check.
		/// </summary>
		public void Save(bool areChildsIncluded = false)
		{
			if (string.IsNullOrEmpty(Name))
			{ return; }

			_userService.UpdateResource(Model);

			if (areChildsIncluded && Model.HasChild)
			{
				foreach (ResourceSheetViewModel resource in Resources)
				{
					resource.Save(true);
				}
			}
		}

		/// <summary>
		/// Writes this node, every ancestor up to the root and every descendant, which are the
		/// nodes the InPool setter can change.
		/// </summary>
		public void SavePool()
		{
			_userService.UpdateResource(Model);
			SaveParentPool(_parent);
			SaveChildPool(this.Resources);
		}

		private void SaveParentPool(ResourceSheetViewModel parent)
		{
			if (parent != null)
			{
				_userService.UpdateResource(parent.Model);
				SaveParentPool(parent._parent);
			}
		}

		private void SaveChildPool(ObservableCollection<ResourceSheetViewModel> resources)
		{
			foreach (var resource in resources)
			{
				_userService.UpdateResource(resource.Model);
				SaveChildPool(resource.Resources);
			}
		}

		#region IDataErrorInfo
		/// <summary>
		/// Validates only Name, and only an exactly empty string; a null name passes this check.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				if (columnName == "Name")
				{
					if (this.Name == string.Empty)
					{ return Ru.SYRELIN.Localization.Properties.Resources.NameAlert1; }
				}

				return string.Empty;
			}
		}

		public string Error { get; private set; }
		#endregion

		/// <summary>
		/// Sets the flag through Model and notifies each child, recursing over the whole subtree.
		/// </summary>
		private void SetUsedResourceInGlobalPoolForChilResources(List<ResourceSheetViewModel> childResources, bool isUsedResourceInGlobalPool)
		{
			foreach (var childResource in childResources)
			{
				childResource.Model.InPool = isUsedResourceInGlobalPool;

				childResource.UpdateIsUsedResourceInGlobalPool();

				if (childResource.Resources != null)
				{
					SetUsedResourceInGlobalPoolForChilResources(childResource.Resources.ToList(), isUsedResourceInGlobalPool);
				}
			}
		}

		/// <summary>
		/// Turning the flag on marks every ancestor. Turning it off clears an ancestor only when
		/// none of its children is still in the pool. Example: if P has children A (in the pool)
		/// and B, clearing B leaves P on. The walk always goes on to the root.
		/// </summary>
		private void SetUsedResourceInGlobalPoolForParentResource(ResourceSheetViewModel parentResourceSchedule, bool isUsedResourceInGlobalPool)
		{
			if (parentResourceSchedule == null)
				return;

			if (isUsedResourceInGlobalPool)
			{
				if (!parentResourceSchedule.InPool)
				{
					parentResourceSchedule.Model.InPool = true;

					parentResourceSchedule.UpdateIsUsedResourceInGlobalPool();
				}
			}
			else
			{
				if (parentResourceSchedule.Resources.All(r => !r.InPool))
				{
					parentResourceSchedule.Model.InPool = false;

					parentResourceSchedule.UpdateIsUsedResourceInGlobalPool();
				}
			}

			SetUsedResourceInGlobalPoolForParentResource(parentResourceSchedule._parent, isUsedResourceInGlobalPool);
		}

		private void UpdateIsUsedResourceInGlobalPool()
		{
			OnPropertyChanged(nameof(InPool));
		}

		/// <summary>
		/// Resources must not be null here; it is null only after Dispose.
		/// </summary>
		private void RedefineIndexes()
		{
			for (var i = 0; i < Resources.Count; i++)
			{
				Resources[i].Order = i;
			}
		}
	}
}

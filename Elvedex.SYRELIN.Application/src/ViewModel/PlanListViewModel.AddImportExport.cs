/*
 * Reloads the plan lists and layouts after a refresh, decides which plan commands are enabled, and
 * creates plans from a blank form, a base plan or template, a .syrelin file or an MS Project XML
 * file, besides exporting plans. Every creation path builds a Plan, wraps it in a
 * ShortPlanViewModel and hands both to AddActualPlanAsync or AddTemplateAsync, which store the
 * plan through _planService, add it to the in-memory lists, filter again and ask the view to
 * select it. The view supplies file paths and dialog results through the AddNewPlan, ExportPlan
 * and ImportPlan events, whose arguments carry the answer back; a null answer stops the action.
 * The permission fields cached by RefreshPermissions are read by IsEditable and the work
 * dictionary dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Microsoft.Win32;
using MelleRa.ProjectModel;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Properties;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.Reports;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.CommonServices;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.Reports.BaseReport;
using Ru.SYRELIN.Localization.Properties;
using Microsoft.Extensions.DependencyInjection;
using Helper = Elvedex.SYRELIN.Application.Helpers.Helper;
using Project = MelleRa.ProjectModel.Project;

namespace Elvedex.SYRELIN.Application.ViewModel
{
	public partial class PlanListViewModel : NavigationTargetViewModel, IHaveCancellableActivities, IDisposable
	{
		/// <summary>
		/// Pending plan custom field descriptions are written first, then resources are reloaded,
		/// then only the folders that were already opened are loaded again, so folders never
		/// visited stay unloaded.
		/// </summary>
		public async Task RefreshAsync()
		{
			await _customFieldsService.SaveCustomFieldDescriptions(this.PlanCustomFields.Select(x => x.Model));

			await ResourceCache.RefreshResourcesAsync();
			RaiseBeforeNeedSelectPlans();

			// A copy of the selection is taken before the lists are reloaded, because
			// SelectedPlans is read again only through this copy, which is handed back by
			// RaiseNeedSelectPlans once loading and filtering are done.
			List<ShortPlanViewModel> selectedPlans = new List<ShortPlanViewModel>(this.SelectedPlans);
			await LoadActualPlansAsync();

			if (FinishePlansWasLoaded)
				await LoadFinishedPlansAsync();

			if (ArchivedPlansWasLoaded)
				await LoadArchivedPlansAsync();

			if (DeletedPlansWasLoaded)
				await LoadDeletedPlansAsync();

			if (TemplatesWasLoaded)
				await LoadTemplatesAsync();

			// The project tree is rebuilt only if it was built before, and filtering runs again
			// only when a period filter state exists.
			if (_projectTreeItems != null)
				UpdateProjectTreeItems(Services);

			if (PeriodFilterState != null)
				await FilterPlansAsync();

			RaiseNeedSelectPlans(selectedPlans);

			await LayoutsDialogViewModel.RefreshLayoutsAsync();

			UpdateLayoutsCommands();

			await UpdateFinancialContour();
		}

		public FinancePermission FinancePermission
		{
			get { return _financePermission; }
		}

		/// <summary>
		/// Fixed at false here, whatever the finance permission holds.
		/// </summary>
		public bool CanReadFinancialContour => false;

		public bool IsEditable
		{
			get
			{
				// Для шаблонов требуется иметь право менять шаблоны.
				return NavigationState != PlanListNavigationState.Templates || _templatesPermission.CanEditTemplates;
			}
		}

		/// <summary>
		/// The base refresh runs first; then each permission of the current user is cached in a
		/// field. IsEditable reads _templatesPermission, so its change is announced afterwards.
		/// </summary>
		protected override async Task RefreshPermissions()
		{
			await base.RefreshPermissions();

			SyrelinUserInfo userInfo = ResourceCache.CurrentUserInfo;
			_workDictionaryPermission = userInfo.GetPermission<WorkDictionaryPermission>();
			_templatesPermission = userInfo.GetPermission<TemplatesPermission>();
			_schedulesPermission = userInfo.GetPermission<SchedulesPermission>();
			_financePermission = userInfo.GetPermission<FinancePermission>();
            _timeSheetsPermission = userInfo.GetPermission<EffortReportsPermission>();
			
			OnPropertyChanged("IsEditable");
		}

		private bool IsCanOpenFastReport()
		{
			return CanOpenFastReport && !IsDisableReportsRibbon;
		}

		/// <summary>
		/// Each Can… check below needs at least one plan and requires every plan in
		/// NavigatedOrSelectedPlans to pass, so a single failing plan disables the command for the
		/// whole selection; for example, with two plans selected and one whose CanStart is false,
		/// launching is off.
		/// </summary>
		private bool CanDeletePlans()
		{
			return AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.CanEditByUserRights);
		}

		private bool CanLaunchPlans()
		{
			return AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.CanStart);
		}

		private bool CanFinishPlans()
		{
			return AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.CanFinish);
		}

		/// <summary>
		/// Restoring needs edit rights together with a plan state that does not allow editing.
		/// </summary>
		private bool CanRestorePlans()
		{
			return AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.CanEditByUserRights && !plan.IsEditableByPlanState);
		}

		/// <summary>
		/// Approve and disapprove share every condition except IsApproved, so for any given plan at
		/// most one of them is enabled.
		/// </summary>
		private bool CanApprovePlans()
		{
			return AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.CanBeModified && plan.IsEditableByPlanState && !plan.IsTemplate && !plan.IsApproved);
		}

		private bool CanDisapprovePlans()
		{
			return AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.CanBeModified && plan.IsEditableByPlanState && !plan.IsTemplate && plan.IsApproved);
		}

		private bool IsPlansApproved()
		{
			return AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.IsApproved);
		}

		private bool CanSendPlansToArchive()
		{
			return AnyPlanSelected && NavigatedOrSelectedPlans.All(plan => plan.CanSendToArchive);
		}

		/// <summary>
		/// The instance shown in the dialog is the one saved afterwards, and only when the dialog
		/// returns true.
		/// </summary>
		private async Task EditWorkDictionaryAsync()
		{
			WorkDictionary workDictionary = await _workDictionaryService.GetWorkDictionaryAsync();
			using (WorkDictionaryDialog workDictionaryDialog = new WorkDictionaryDialog(workDictionary, ResourceCache.AllowedResourcesTree, true, _workDictionaryPermission))
			{
				if (Helper.LaunchDialog(workDictionaryDialog) == true)
					await _workDictionaryService.SaveWorkDictionaryAsync(workDictionary);
			}
		}

		private void OpenProjectDialog(object param)
		{
			using (ProjectsTreeDialog projectsTreeDialog = new ProjectsTreeDialog(null, Services, false))
			{
				Helper.LaunchDialog(projectsTreeDialog);
			}
		}

		/// <summary>
		/// Any task whose SubPlanId names no plan in ActualPlans loses the link; one warning is
		/// shown if at least one link was cleared. For example, three tasks linking to an absent
		/// plan are all cleared and the message appears once.
		/// </summary>
		private void CorrectSubPlans(Plan plan)
		{
			List<Work> taskItems = plan.TaskItems.Where(task => !string.IsNullOrEmpty(task.SubPlanId) && ActualPlans.All(p => p.Model.SaveId != task.SubPlanId)).ToList();
			if (taskItems.Count > 0)
			{
				foreach (Work taskItem in taskItems)
				{
					taskItem.SubPlanId = string.Empty;
				}
				MessageBox.Show(ResourceHelper.PlanToProject(Resources.PlansNotFound, Resources.PlansNotFoundNetwork),
				                Resources.Warning,
				                MessageBoxButton.OK,
				                MessageBoxImage.Warning);
			}
		}

		/// <summary>
		/// Blank creation (or creation from a base plan or template): the view edits the main data
		/// through AddNewPlan, and the plan is stored only if a non-null result comes back. Any
		/// exception resets IsBusy and goes to ErrorHandler.
		/// </summary>
		private async Task AddProjectAsync(PlanDialogMode planDialogMode)
		{
			try
			{
				if (!CanChangeViewState)
					return;
				Plan plan = new Plan
				{
					Autor = ResourceCache.CurrentUser.Name,
					AutorId = ResourceCache.CurrentUserId,
					CreateDate = DateTime.Now,
					ProjectId = null,
					State = NavigationState == PlanListNavigationState.Templates ? PlanState.Template : PlanState.Planned,
				};
				ShortPlanViewModel planViewModel = await ShortPlanViewModel.CreateAsync(plan, Services, null, this);
				PlanMainData plainMainData = await planViewModel.GetPlanMainDataAsync();
				plainMainData.Mode = planDialogMode;
			    switch (planDialogMode)
			    {
			        case (PlanDialogMode.PlanBase):
			            {
			                // IsBusy covers only the loading of base plans or templates and is
			                // cleared before the dialog event is raised.
			                IsBusy = true;
			                plainMainData.BasePlans = await GetBasePlanInfoViewModelsAsync();
			                break;
			            }
			        case PlanDialogMode.TemplateBase:
			            {
			                IsBusy = true;
			                plainMainData.BasePlans = await GetBaseTemplateInfoViewModelsAsync();
			                break;
			            }
			    }
				plainMainData.Responsible = ResourceCache.CurrentUser;
                
				var arg = new AsyncEventArg<PlanMainData>(plainMainData);
				IsBusy = false;
				AddNewPlan?.Invoke(this, arg);
				// The view completes ResultTask; a null result means the dialog was cancelled and
				// nothing is stored.
				PlanMainData data = await arg.ResultTask;
				if (data == null)
					return;
				// The data is applied, project info and task items are synchronised and task times
				// recalculated before the plan is stored.
				await planViewModel.SetPlanMainDataAsync(data);
				planViewModel.SetProjectInfo();
				planViewModel.SynchTaskItems();
    			await planViewModel.UpdatePlanTasksTimesAsync();
				if (planViewModel.IsTemplate)
					await AddTemplateAsync(planViewModel, plan);
				else
				{
					// Tasks copied from a template get the current user as initiator where none is
					// set.
					if (arg.Data.Mode == PlanDialogMode.TemplateBase)
					{
						FillTasksIniciator(plan);
					}
					await AddActualPlanAsync(planViewModel, plan);
				}
			}
			catch (Exception exception)
			{
				IsBusy = false;
				ErrorHandler.HandleError(exception);
			}
		}

		/// <summary>
		/// Queries the service for actual, template and archived plan infos, appended in that
		/// order.
		/// </summary>
		private async Task<List<PlanInfo>> GetBasePlanInfosAsync()
		{
			List<PlanInfo> planInfos = await _planService.GetPlansInfosAsync(PlanServiceFolder.Actual);
			List<PlanInfo> templateInfos = await _planService.GetPlansInfosAsync(PlanServiceFolder.Templates);
			planInfos.AddRange(templateInfos);
			List<PlanInfo> archivInfos = await _planService.GetPlansInfosAsync(PlanServiceFolder.Archived);
			planInfos.AddRange(archivInfos);
			return planInfos;
		}
        
		/// <summary>
		/// Uses the loaded actual plans plus the finished and archived dictionaries, so it covers
		/// finished plans but not templates, unlike GetBasePlanInfosAsync.
		/// </summary>
		private async Task<List<PlanInfo>> GetCachedBasePlanInfosAsync()
		{
			List<PlanInfo> planInfos = ActualPlansInfo.Select(x => x.Model).ToList();
			List<PlanInfo> finishedInfos = (await GetFinishedPlanInfoDictionaryAsync(Services)).Select(x => x.Model).ToList();
			planInfos.AddRange(finishedInfos);
			List<PlanInfo> archivedInfos = (await GetArchivedPlanInfoDictionaryAsync(Services)).Select(x => x.Model).ToList();
			planInfos.AddRange(archivedInfos);
			return planInfos;
		}
        /// <summary>
        /// An explicit right for the resource decides: denied only when its real access is Deny.
        /// Without one, the plan counts as denied when the current user's default plan access does
        /// not allow reading.
        /// </summary>
        public bool IsDeniedFor(Plan plan, ResourceId userId)
        {
            UserRight resourceRight = plan.UserRights.GetUserRightForResource(userId);
            if (resourceRight != null)
            {
                return resourceRight.GetRealAccess() == AccessLevel.Deny;
            }
            return !ResourceCache.CurrentUserInfo.GetPermission<PlanDefaultAccessPermission>().CanReadPlan;
        }
		/// <summary>
		/// A ShortPlanViewModel is built for each info only to check access; infos whose view model
		/// is null are skipped, and the info objects, not the view models, are returned.
		/// </summary>
		private async Task<List<PlanInfoViewModel>> GetNotDeniedPlansAsync(PlanInfoDictionary planInfoList)
		{
			List<PlanInfoViewModel> notDeniedPlans = new List<PlanInfoViewModel>();
			foreach (PlanInfoViewModel planInfoViewModel in planInfoList)
			{
				ShortPlanViewModel planViewModel = await ShortPlanViewModel.CreateAsync(planInfoViewModel, Services);
				if (planViewModel == null)
					continue;
				if (!planViewModel.IsDeniedFor(ResourceCache.CurrentUserId))
					notDeniedPlans.Add(planInfoViewModel);
			}
			return notDeniedPlans;
		}

		private void FillTasksIniciator(Plan plan)
		{
			foreach (Work taskItem in plan.TaskItems.Where(t => t.Iniciator == null))
			{
				taskItem.Iniciator = ResourceCache.CurrentUser;
			}
		}

		/// <summary>
		/// The creator right is set before CreatePlanAsync so it is stored with the plan, and the
		/// plan is added to both ActualPlans and ActualPlansInfo so the two lists stay in step.
		/// </summary>
		private async Task AddActualPlanAsync(ShortPlanViewModel planViewModel, Plan plan)
		{
			SetCreatorRightForPlan(planViewModel.Model);
			await _planService.CreatePlanAsync(plan);
			ActualPlans.Add(planViewModel);
			ActualPlansInfo.Add(new PlanInfoViewModel(planViewModel));
			// The actual state filter is selected and the list filtered again, so the new plan is
			// visible before it is selected.
			_actualStateFilter.SetSelected();
			await FilterPlansAsync();

			RaiseNeedSelectPlan(planViewModel);
		}

		private async Task AddTemplateAsync(ShortPlanViewModel planViewModel, Plan plan)
		{
			// Outer task ids are cleared on every task, then the plan is created and its state
			// updated, and it is added to both template collections before filtering.
			SetCreatorRightForPlan(planViewModel.Model);
			// У новых задач номера зачем-то были...
			if (planViewModel.TaskItems != null)
				foreach (WorkViewModel workViewModel in planViewModel.TaskItems)
				{
					workViewModel.OuterTaskId = null;
					workViewModel.OuterTaskToPlanningId = null;
				}
			await _planService.CreatePlanAsync(plan);
			await _planService.UpdatePlanStateAsync(plan);
			(await GetTemplatesAsync()).Add(planViewModel);
			(await GetTemplateInfoDictionaryAsync(Services)).Add(new PlanInfoViewModel(planViewModel));
			await FilterPlansAsync();

			RaiseNeedSelectPlan(planViewModel);
		}

		/// <summary>
		/// Catch order matters: IO and access errors get their own messages before the general
		/// handler takes the rest.
		/// </summary>
		private void OnExportAllPlansToMsProjectCommand()
		{
			var saveFileDialog = new SaveFileDialog {Filter = "Project XML Files | *.xml"};
			if (saveFileDialog.ShowDialog() == true)
			{
				try
				{
					GetProjectsMapping().Document.Save(saveFileDialog.FileName);
				}
				catch (IOException exception)
				{
					ErrorHandler.HandleError(Resources.AccessToFileFailed, exception);
				}
				catch (UnauthorizedAccessException exception)
				{
					ErrorHandler.HandleError(Resources.AccessToFileDenied, exception);
				}
				catch (Exception e)
				{
					ErrorHandler.HandleError(e);
				}
			}
		}

		/// <summary>
		/// Starts from an embedded project template and adds one task per actual plan, with IDs 1,
		/// 2, 3 in list order. A plan with base dates 1st–10th gets start 1st and end 11th, because
		/// the end is shifted by one day; without an end date the end equals the start, and without
		/// a start date today is used.
		/// </summary>
		private Project GetProjectsMapping()
		{
            var project = Project.FromStream(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("SYRELIN.TemplateAllProjects.xml"));
			List<ShortPlanViewModel> plans = ActualPlans.ToList();
			for (int i = 0; i < plans.Count; i++)
			{
				ShortPlanViewModel plan = ActualPlans[i];
				var task = project.CreateTask();
				task.ID = i + 1;
				task.TaskName = plan.PlanName;
			    // The default namespace of the task element is used so the added Cost element sits
			    // in the same namespace as the task's other elements.
			    XNamespace ns = task.XElement.GetDefaultNamespace();
				if (plan.BaseStartTime != null)
				{
					task.StartDate = plan.BaseStartTime.Value;
					task.PreferredStartTime = plan.BaseStartTime.Value;
				}
				else
				{
					task.StartDate = DateTime.Today;
					task.PreferredStartTime = DateTime.Today;
				}

				task.EndDate = plan.BaseEndTime == null ? task.StartDate : plan.BaseEndTime.Value.AddDays(1);
				// Duration is set to zero whenever either base date is known.
				if (plan.BaseStartTime != null || plan.BaseEndTime != null)
					task.Duration = TimeSpan.Zero;
				if (plan.Responsible != null)
					task.AssignedResources = plan.Responsible.Name;
				if (plan.PlannedCost != 0)
				{
				    // A planned cost of 12.5 is written as 1250; a cost of zero writes no Cost
				    // element.
				    double? unitCost = plan.PlannedCost * 100;
				    task.XElement.Add(new XElement(ns + "Cost", unitCost));
				}
				project.Tasks.Add(task);
			}
			return project;
		}

		/// <summary>
		/// Экспорт выделенного плана в файл .syrelin, путь к которому даёт представление.
		/// </summary>
		private async Task ExportSelectedPlanAsync()
		{
			// The view fills in the target path; a null path cancels the export.
			var arg = new EventArg<string>(null);
			ExportPlan(this, arg);
			if (arg.Data == null)
				return;
			// The plan is read again, so the finance stripping of the export leaves the shown plan as it is.
			Plan plan = await _planService.GetPlanAsync(SelectedPlan.Model.SaveId);
			var serializablePlan = new SerializablePlan(plan, PlanCustomFields.Select(x => x.Model).ToList(),
				await _customFieldsService.GetCustomFieldsForPlan(plan.SaveId), _dataBaseService.GetDataBaseName(), Helper.GetSyrelinVersion());
			// Finance data is adjusted to the user's FinancePermission before the file is written.
			_planFileService.SavePlanToFile(arg.Data, PermissionHelper.SetFinancePermissionForExport(ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>(), serializablePlan));
		}

		/// <summary>
		/// Импорт плана из файла, путь к которому даёт представление: .syrelin - новым планом
		/// (шаблоном), XML MS Project - через SetProjectMappingAsync.
		/// </summary>
		private async Task ImportPlanFromFileAsync()
		{
			var arg = new EventArg<string>(null);
			ImportPlan(this, arg);
			if (arg.Data == null)
				return;
			// The extension check ignores case, so "plan.SYRELIN" is read as a plan file, while
			// any other path, such as "plan.xml", is read as MS Project XML text.
			if (!arg.Data.EndsWith(".syrelin", StringComparison.OrdinalIgnoreCase))
			{
				await SetProjectMappingAsync(File.ReadAllText(arg.Data));
				return;
			}
			SerializablePlan serializablePlan = _planFileService.GetPlanFromFile(arg.Data);
			// Finance and custom field permissions are applied to the loaded plan before it is
			// adjusted to this database and its resources.
			PermissionHelper.SetFinancePermissionForImport(ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>(), serializablePlan);
			PermissionHelper.SetCustomFieldPermissionForImport(ResourceCache.CurrentUserInfo.GetPermission<CustomFieldsPermission>(), serializablePlan);
			Plan plan = serializablePlan.GetAdjustedForDataBasePlan(_dataBaseService.GetDataBaseName(), ResourceCache.CurrentUser,
				ResourceCache.AllResourcesList, PlanCustomFields.Select(x => x.Model).ToList());
			// Names already used in the same state folder are passed in; a false result stops the
			// import without storing anything.
			if (!RenamePlanIfNeeded(plan, new HashSet<string>(await PlanCollectionByStateAsync(plan.State))))
				return;
			CorrectSubPlans(plan);
			CorrectTaskJournals(plan);
			ShortPlanViewModel planViewModel = await ShortPlanViewModel.CreateAsync(plan, Services, null, this);
			if (planViewModel.IsTemplate)
				await AddTemplateAsync(planViewModel, plan);
			else
				await AddActualPlanAsync(planViewModel, plan);
			// Custom field values are saved after the plan exists, keyed by its SaveId.
			await _customFieldsService.SaveCustomFieldsForPlan(plan.SaveId, serializablePlan.CustomFields);
		}

        /// <summary>
        /// Finance data is adjusted in the raw XML before parsing. The plan gets the project's base
        /// dates, and every task with an indent level of at least zero becomes a work; tasks with a
        /// negative indent are skipped.
        /// </summary>
        private async Task SetProjectMappingAsync(string xml)
		{
            xml = PermissionHelper.SetFinancePermissionForProjectImport(ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>(), xml);
		    XDocument xdoc = XDocument.Parse(xml);
		    var project = new Project(xdoc);
			Plan plan = new Plan
			{
				Autor = ResourceCache.CurrentUser.Name,
				AutorId = ResourceCache.CurrentUserId,
				CreateDate = DateTime.Now,
				ProjectId = null,
				State = NavigationState == PlanListNavigationState.Templates ? PlanState.Template : PlanState.Planned,
				BaseStartTime = project.BaseStartTime,
				BaseEndTime = project.BaseEndTime
			};
			IEnumerable<string> planNames = await PlanCollectionByStateAsync(plan.State);
			if (!RenamePlanIfNeeded(plan, new HashSet<string>(planNames)))
				return;
			CorrectSubPlans(plan);
			CorrectTaskJournals(plan);
			ShortPlanViewModel planViewModel = await ShortPlanViewModel.CreateAsync(plan, Services, null, this);
			List<ProjectTask> allProjectTasks = project.Tasks.ToList();
			// Both the full task list and the list without negative indents are given to
			// predecessor lookup.
			List<ProjectTask> progectTaskList = allProjectTasks.Where(task => task.IndentLevel >= 0).ToList();
			foreach (ProjectTask projectTask in allProjectTasks)
			{
				if (projectTask.IndentLevel < 0)
					continue;
				var work = new WorkViewModel(new Work
				{
					TaskId = planViewModel.TaskItems.Count + 1,
					TaskName = projectTask.TaskName,
					// здесь корректируем время начала работы из-за ограничений Жесткая дата и С учетом зависимостей
					PreferredStartTime = DateTimeExtendion.GetMin(projectTask.PreferredStartTime, projectTask.StartDate),
					StartTime    = projectTask.StartDate,
					RequiredEffort = projectTask.Effort,
					Duration = projectTask.Duration,
					IndentLevel = projectTask.IndentLevel,
					PredecessorIndices = GetPredecessorIndicesFromProjectTasks(allProjectTasks, progectTaskList, projectTask),
					ComplitePercent = projectTask.ProgressPercent,
					TaskInfo = new TaskInfo()
				}, planViewModel);
				// берем первый ресурс из проекта
				KeyValuePair<string, decimal> resourcePair = GetMsProjectResource(projectTask.AssignedResources);
				// The first resource whose name matches exactly is assigned; with no match the
				// work stays without a resource.
				Resource resource = ResourceCache.AllResourcesList.FirstOrDefault(x => x.Name == resourcePair.Key);
				if (resource != null)
				{
					work.Resource = resource;
					work.Resources = resource.ResourceId.GetAssigmentsString(resourcePair.Value);
				}
				planViewModel.TaskItems.Add(work);
			}
			// Task items are synchronised once after all works are added, then the plan is stored
			// and the list filtered again.
			planViewModel.SynchTaskItems();
            await AddActualPlanAsync(planViewModel, plan);
			await FilterPlansAsync();
		}
	}
}

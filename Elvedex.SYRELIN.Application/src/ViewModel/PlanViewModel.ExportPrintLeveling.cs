/*
 * Exports the plan to a Microsoft Project XML file, builds Word or Excel plan reports, runs print
 * preview mode and checks whether activities can be moved during resource leveling. Export loads
 * an embedded empty-project template and adds a base calendar and one calendar per cached
 * resource. It then re-reads the template as a Project, appends a task for every activity except
 * the project row, and writes the XML after finance-permission processing. Print mode saves GC's
 * visible range, narrows it to the plan's task span with weekends hidden, and restores the range
 * when the print control raises Closed. Plan correction and leveling push the current works state
 * onto the undo manager, then set IgnorePush while they change activities, so their individual
 * edits do not become separate undo steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Xml;
using System.Xml.Linq;
using FastReport.Utils;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.Async;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.View.PlanGantt;
using Elvedex.SYRELIN.Application.ViewModel.Printing;
using Elvedex.SYRELIN.Application.ViewModel.UndoRedo;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.GanttControl.Extensions;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.GanttControl.Tools;
using Elvedex.SYRELIN.GanttControl.Tools.MsProject;
using Elvedex.SYRELIN.Reports.BaseReport;
using Elvedex.SYRELIN.UndoRedoManager;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Work = Elvedex.SYRELIN.Data.Models.Work;
using static Elvedex.SYRELIN.Application.Helpers.Helper;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using Project = Elvedex.SYRELIN.GanttControl.Tools.MsProject.Project;

namespace Elvedex.SYRELIN.Application.ViewModel
{
	public partial class PlanViewModel : NavigationTargetViewModel
	{
		#region Создание обходного проекта
		/// <summary>
		/// Asks for a target file and exports to it. If the project row is shown, it is hidden for
		/// the export and shown again afterwards. File access errors get their own messages, and
		/// any other exception shows its own message.
		/// </summary>
		private async Task ExportToProjectAsync()
		{
			SaveFileDialog xmlDialog = new SaveFileDialog
			{
				Filter = @"Project XML Files | *.xml",
				FileName = PlanInfo.PlanName
			};

			// ShowDialog returns null when the dialog is closed, so only an explicit confirmation
			// continues.
			if (xmlDialog.ShowDialog() != true) return;

			try
			{
				if (ShowProjectTask.Value)
				{
					await HideProjectTaskAsync();
				}
				AddContentToProject(xmlDialog.FileName);
				if (ShowProjectTask.Value)
				{
					await DisplayProjectTaskAsync();
				}
			}
			catch (IOException ex)
			{
				MessageBox.Show(Resources.AccessToFileFailed, Resources.Error, MessageBoxButton.OK,
					MessageBoxImage.Error);
			}
			catch (UnauthorizedAccessException ex)
			{
				MessageBox.Show(Resources.AccessToFileDenied, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			catch (Exception e)
			{
				MessageBox.Show(e.Message, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Shows the report selection dialog, then a save dialog, and renders the chosen report to
		/// the selected file. Every exception, including the one GetOutputFileFilter throws for an
		/// unsupported output type, is passed to ErrorHandler.
		/// </summary>
		private void CreatePlanReport(OutputPluginType outputType)
		{
			try
			{
				PlanReportViewModel reportVm = new PlanReportViewModel(FilteredResources, this, outputType);
				PlanReportDialog reportDialog = new PlanReportDialog(reportVm);
				if (PlanReportEvent.Invoke(reportDialog))
				{
					IReport report = reportVm.ActiveReport;
					if (report is HorizontalReportBase horizontalReport)
					{
						horizontalReport.Dispatcher = GC.Dispatcher;
					}
					if (report != null)
					{
						// The default file name joins the project name and the report description,
						// for example "Plan A" and "Costs" give "Plan A. Costs".
						string name = PlanInfo.ProjectShowabeName + ". " + report.Description;
						SaveFileDialog saveFileDialog = new SaveFileDialog
						{
							AddExtension = true,
							Filter = GetOutputFileFilter(outputType),
							FileName = name,
							CheckPathExists = true,
							OverwritePrompt = true
						};
						if (ShowSaveFileDialog.Invoke(saveFileDialog))
						{
							report.Report(outputType, saveFileDialog.FileName,
								reportVm.ShowWhenDone);
						}
					}
				}
			}
			catch (Exception eh)
			{
				ErrorHandler.HandleError(eh);
			}
		}

		/// <summary>
		/// Only Word and Excel have a save filter, and any other OutputPluginType throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public string GetOutputFileFilter(OutputPluginType pluginType)
		{
			switch (pluginType)
			{
				case OutputPluginType.Word:
					return "Word Document (*.docx)|*.docx";
				case OutputPluginType.Excel:
					return "Excel Workbook (*.xlsx)|*.xlsx";
				default:
					throw new ArgumentOutOfRangeException(nameof(pluginType));
			}
		}

		/// <summary>
		/// IsBusy stays true for the whole export and is reset in finally, even when loading, a
		/// lookup or saving throws.
		/// </summary>
		private void AddContentToProject(string fileName)
		{
			try
			{
				IsBusy = true;
				XDocument xDocument = XDocument.Load(XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(@"Elvedex.SYRELIN.Application.EmptyProject.xml")));
				MsProjectHelper.AddBaseCalendar(xDocument, PlanInfo.Calendar);
				Dictionary<Resource, int> resourceUIDs = new Dictionary<Resource, int>();

				List<Resource> resources = ResourceCache.AllResourcesList;
				foreach (Resource resource in resources)
				{

					// The map keeps the UID of the calendar created for each resource, not a
					// resource UID. A resource that appears twice in the list makes Add throw.
					int calendarUID = MsProjectHelper.AddResourceCalendar(xDocument, resource);
					resourceUIDs.Add(resource, calendarUID);
				}

				// The template is serialized to memory and rewound so that Project.FromStream
				// reads it from the first byte. Without the rewind the reader would start at the
				// end of the stream.
				Stream earlyVersionOfProject = new MemoryStream();
				xDocument.Save(earlyVersionOfProject);
				earlyVersionOfProject.Position = 0;
				Project project = Project.FromStream(earlyVersionOfProject);
				project.InitFrom(GanttModel);

				foreach (ProjectResource resource in project.ResourceList)
				{
					// The new elements use the document's default namespace. Without it they would
					// land in the empty namespace and would not match the template's other
					// elements.
					XNamespace defaultNamespace = resource.XElement.GetDefaultNamespace();

					resource.XElement.Add(new XElement(defaultNamespace + "Type", 1));
					// Cached resources are matched to exported resources by name, and First throws
					// if no cached resource has that name.
					Resource res = resources.First(x => x.Name == resource.ResourceName);
					resource.XElement.Add(new XElement(defaultNamespace + "StandardRate", res.WageRate));

					if (resourceUIDs.ContainsKey(res))
					{
						resource.XElement.Add(new XElement(defaultNamespace + "CalendarUID",
							resourceUIDs[res]));
					}
				}

				foreach (IPlanActivity activity in GanttModel.AllActivities)
				{
					// The project row is the template's summary task (UID 0), which hiding it does
					// not take out of AllActivities.
					if (activity.IsProjectActivity)
					{
						continue;
					}
					// Each remaining activity becomes one task that keeps the activity's Id.
					ProjectTask task = project.CreateTask();
					task.ID = activity.Id;
					project.Tasks.Add(task);

					task.Type = ProjectTaskType.FixedUnits;
					task.StartDate = activity.Start;
					task.PreferredStartTime = activity.Start;
					task.ProgressPercent = activity.Progress;
					task.Effort = activity.Effort;
					task.Duration = activity.Duration;
					task.EndDate = activity.End;
					// Indent levels drop by one, so an activity at IndentLevel 2 is written at
					// level 1.
					task.IndentLevel = activity.IndentLevel - 1;
					task.SortOrder = activity.SortOrder;
					task.TaskName = activity.Title;
					task.PredecessorIndices = activity.PredecessorIndexString;
					// Each assignment is written as the resource's 1-based position in
					// ResourceList followed by its units. For example, resources at positions 0
					// and 2 with 50 and 100 units give "1[50%],3[100%]". A name with no matching
					// resource gives IndexOf -1 and so the number 0. An activity with no
					// assignments gets an empty string.
					task.AssignedResources = activity.Assignments?.Any() == true
					? string.Join(",",
						activity.Assignments.Select(
							x => $"{1 + project.ResourceList.IndexOf(project.ResourceList.FirstOrDefault(y => y.ResourceName == x.Resource.ResourceName))}[{x.AllocationUnits}%]"))
					: string.Empty;
				}

				// The permission step returns XML text, which is parsed again so that XmlDocument
				// writes it to the chosen file.
				var documentPath = SetFinancePermissionToDocument(project.Document.ToString());
				var document = new XmlDocument();
				document.LoadXml(documentPath);
				document.Save(fileName);
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Applies the current user's FinancePermission to the exported XML text through
		/// PermissionHelper.
		/// </summary>
		private string SetFinancePermissionToDocument(string xml)
		{
			var financePermission = ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>();
			return PermissionHelper.SetFinancePermissionForProjectExport(financePermission, xml);
		}
		#endregion

		/// <summary>
		/// These three properties read from the current print control and fall back to null, an
		/// empty string and false when no print control exists.
		/// </summary>
		public IDocumentPaginatorSource PrintDocument
		{
			get { return PrintControlViewModel?.Document; }
		}

		public string PrintBusyContent
		{
			get { return PrintControlViewModel?.BusyContent ?? string.Empty; }
		}

		public bool PrintIsBusy
		{
			get { return PrintControlViewModel?.IsBusy ?? false; }
		}

		public PrintControlViewModel PrintControlViewModel
		{
			get { return _printControlViewModel; }
			// Change notification is raised only when a different instance is assigned.
			set
			{
				if (_printControlViewModel != value)
				{
					_printControlViewModel = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Undoes OnExecutePrintCommand: shows weekends again and restores the saved visible range.
		/// The handler is detached before the property is cleared, because after that the instance
		/// can no longer be reached.
		/// </summary>
		public void OnClosePrintControl()
		{
			GC.ShowWeekEnds();
			GC.VisibleRange.Start = _chartStartTime;
			GC.VisibleRange.End = _chartEndTime;
			IsInPrintMode = false;
			PrintControlViewModel.PropertyChanged -= OnPrintControlPropertyChanged;
			PrintControlViewModel = null;
			GC.ScrollToPlanStart();
		}

		private async Task OnExecutePrintCommand()
        {
			IsInPrintMode = true;
			// The visible range is saved before it is changed, so that OnClosePrintControl can
			// restore it.
			_chartStartTime = GC.VisibleRange.Start;
			_chartEndTime = GC.VisibleRange.End;
			// Task times are refreshed before TasksStartTime and TasksEndTime are read.
			await PlanInfo.UpdatePlanTasksTimesAsync();
			GC.HideWeekEnds();
			GC.VisibleRange.Start = PlanInfo.TasksStartTime?.Date ?? DateTime.Today;
			// The end is the day after the last task's date, so the last day is included. For
			// example, tasks from 3 March 14:00 to 10 March 09:00 show 3 March 00:00 to 11 March
			// 00:00. With no end time the range is the start day plus one, and with no times at
			// all it is today to tomorrow.
			GC.VisibleRange.End = PlanInfo.TasksEndTime?.Date.AddDays(1) ?? (PlanInfo.TasksStartTime?.Date ?? DateTime.Today).AddDays(1);

			PrintControlViewModel = new PrintControlViewModel(this);
			// The handlers are attached before UpdateDocumentFirstTime, so the first document
			// change is already relayed.
			PrintControlViewModel.PropertyChanged += OnPrintControlPropertyChanged;
			PrintControlViewModel.Closed += OnClosePrintControl;
			PrintControlViewModel.UpdateDocumentFirstTime();
		}

		/// <summary>
		/// Relays the print control's changes under this view model's own property names, so
		/// bindings to PrintDocument, PrintIsBusy and PrintBusyContent update.
		/// </summary>
		private void OnPrintControlPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(PrintControlViewModel.Document):
					OnPropertyChanged(nameof(PrintDocument));
					break;

				case nameof(PrintControlViewModel.IsBusy):
					OnPropertyChanged(nameof(PrintIsBusy));
					break;

				case nameof(PrintControlViewModel.BusyContent):
					OnPropertyChanged(nameof(PrintBusyContent));
					break;
			}
		}

		/// <summary>
		/// When insertion is allowed, adds a task directly or opens the work dictionary. _allowSave
		/// is set after either path.
		/// </summary>
		private async Task OnAddAsync(bool hasEffort, bool isStage = false)
		{
			if (CanInsert())
			{
				if (IsEnableAddTask)
				{
					OnAddTask(hasEffort, isStage);
				}
				else
				{
					await OnWorkDictionaryAsync();
				}
				_allowSave = true;
			}
		}

		#region UndoRedoCorrectPlanWorks
		private void OnCorrectPlanToDate()
		{
			var correctDialogVm = new CorrectDialogViewModel(PlanInfo);
			var dialog = new CorrectPlanDialog(correctDialogVm);
			if (ShowDialog(dialog))
			{
				// The state before correction is pushed with RestoreCorrectedWorks as its undo
				// action before anything changes.
				UndoRedoManager.UndoRedoManager.Instance().Push((RestoreCorrectedWorks), GetCurrentWorksState());
				try
				{
					UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
					// The Gantt is expanded while the plan is corrected, and the recorded
					// expansion is restored afterwards.
					Dictionary<int, bool> expandDictionary = GC.ExpandAndGetInfo();
					correctDialogVm.CorrectPlan();
					GC.UnExpandGantt(expandDictionary);
					ScaleToFitCommand.Command.Execute(null);
				}
				finally
				{
					UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
				}
			}
		}
		/// <summary>
		/// Acts as the undo action for leveling. It first pushes itself with the current state, so
		/// the restore can be reversed in turn.
		/// </summary>
		private void RestoreStateBeforeLeveling(IEnumerable<CorrectWorkDataState> workDatas)
		{
			UndoRedoManager.UndoRedoManager.Instance().Push(RestoreStateBeforeLeveling, GetCurrentWorksState());
			UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
			try
			{
				// Each saved entry is matched to an activity by the GuidId of its data source,
				// with a linear search. Entries with no matching activity are skipped.
				foreach (CorrectWorkDataState data in workDatas)
				{
					IPlanActivity activity = null;
					foreach (IPlanActivity act in GanttModel.AllActivities)
					{
						if (act?.GetDataSource()?.GuidId is Guid guid && (Guid?)guid == data.GuidId)
						{
							activity = act;
							break;
						}
					}
					if (activity != null)
					{
						activity.PreferredStart = data.PreferredStartTime;
						activity.Start = data.StartTime;
						activity.GetDataSource().PredecessorIndices = data.PredecessorIndices;
					}
				}
			}
			finally
			{
				UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
			}
		}
		#endregion UndoRedoCorrectPlanWorks

		#region Leveling
		/// <summary>
		/// Any exception while reading TaskItems is treated as "cannot level".
		/// </summary>
		private bool CanLevelResources()
		{
			try
			{
				return IsEditable && TaskItems.Any();
			}
			catch (Exception)
			{
				return false;
			}
		}

		private async Task LevelResourcesAsync()
		{
			// Clearing the stored "apply to all" answer means every leveling run asks again about
			// blocking dependencies.
			_removeAllBlockingDependencies = null;

			var isFinished = await SaveProjectAsync(true);
			var start = PlanInfo.TasksStartTime ?? PlanInfo.BaseStartTime;
			// When neither TasksStartTime nor BaseStartTime is set, the method returns before
			// anything is pushed to the undo manager.
			if (start == null)
			{
				return;
			}

			try
			{
				if (isFinished)
				{
					await RefreshProjectAsync();
				}

				// The undo state is pushed before IgnorePush is set, so this push is recorded and
				// the leveling edits that follow are not.
				UndoRedoManager.UndoRedoManager.Instance()
					.Push(RestoreStateBeforeLeveling, GetCurrentWorksState());
				UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;

				if (ShowProjectTask.Value)
				{
					await HideProjectTaskAsync();
				}

				if (GanttModel.AllActivities.Any())
				{
					LevelResources(GanttModel.AllActivities, true, start.Value);
				}
			}
			finally
			{
				// The nested finally clears IgnorePush even if showing the project row again
				// throws.
				try
				{
					if (ShowProjectTask .Value)
					{
						await DisplayProjectTaskAsync();
					}
				}
				finally
				{
					UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
				}
			}
		}

		/// <summary>
		/// Returns true when the user chooses to break the link. If the user ticks "apply to all",
		/// the answer is stored, and later conflicts in the same run use it without a dialog.
		/// </summary>
		private bool ConfirmRemoveDependencyOnLeveling(string workName, string successorName)
		{
			var dialog = new ConflictDialog(Resources.LevelResources,
				string.Format(Resources.ConfirmRemoveDependencyOnLeveling, workName, successorName),
				Resources.BreakLink, Elvedex.SYRELIN.Application.Dialogs.ConflictDialogIcon.Warning);
			LaunchDialog(dialog);

			var result = dialog.Result == ConflictDialogResult.Action;
			if (dialog.IsApplyToAll)
			{
				_removeAllBlockingDependencies = result;
			}
			return result;
		}

		/// <summary>
		/// An activity cannot move when it has a given finish, is a summary, or has its start or
		/// end blocked for correction. Unless includeCompletingTasks is set, activities with an
		/// outer task id or any progress also stay fixed. The linked predecessors and successors
		/// are then checked as well.
		/// </summary>
		private bool CanMove(IPlanActivity activity, bool includeCompletingTasks,
			CheckingPathMoving path = CheckingPathMoving.Both)
		{
			if (activity.GetDataSource().IsGivenFinishTask
				|| activity.IsSummary
				|| activity.IsStartTimeBlockedForCorrection
				|| activity.IsEndTimeBlockedForCorrection)
			{
				return false;
			}

			if (!includeCompletingTasks
				&& (activity.GetDataSource().HasOuterTaskId || activity.Progress > 0))
			{
				return false;
			}

			// The recursive calls pass a single direction, so a predecessor check keeps walking
			// upstream and never turns back into successors.
			if (path == CheckingPathMoving.Both
				|| path == CheckingPathMoving.Predecessors)
			{
				if (!CanMovePredecessors(activity, includeCompletingTasks))
				{
					return false;
				}
			}

			if (path == CheckingPathMoving.Both
				|| path == CheckingPathMoving.Successors)
			{
				if (!CanMoveSuccessors(activity, includeCompletingTasks))
				{
					return false;
				}
			}

			//Проверяем, можно ли ещё подвинуть работу.
			if (activity.Start == activity.CalcMaxStart(false)
				|| activity.End == activity.CalcMaxEnd(false))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// For each predecessor that cannot move, uses the stored answer or asks the user. If
		/// breaking is allowed, the link is removed and the predecessor's start, read beforehand,
		/// is set again so it stays where it was. A refusal returns false at once.
		/// </summary>
		private bool CanMovePredecessors(IPlanActivity act, bool includeCompletingTasks)
		{
			foreach (IPlanActivityDependency link in GanttModel.Dependencies.GetPredecessors(act))
			{
				if (!CanMove(link.FromActivity, includeCompletingTasks,
					CheckingPathMoving.Predecessors))
				{
					var fromActivity = link.FromActivity;
					var start = link.FromActivity.Start;
					if (_removeAllBlockingDependencies != null)
					{
						if (_removeAllBlockingDependencies != true)
						{
							return false;
						}
					}
					else if (
						!ConfirmRemoveDependencyOnLeveling(link.FromActivity.Title,
							link.ToActivity.Title))
					{
						return false;
					}

					GanttModel.Dependencies.Remove(link);
					SetStartTime(fromActivity, start);
				}
			}

			return true;
		}

		/// <summary>
		/// Works like CanMovePredecessors, but walks successor links and resets the successor's
		/// start after the link is removed.
		/// </summary>
		private bool CanMoveSuccessors(IPlanActivity act, bool includeCompletingTasks)
		{
			foreach (IPlanActivityDependency link in GanttModel.Dependencies.GetSuccessors(act))
			{
				if (!CanMove(link.ToActivity, includeCompletingTasks,
					CheckingPathMoving.Successors))
				{
					var toActivity = link.ToActivity;
					var start = link.ToActivity.Start;
					if (_removeAllBlockingDependencies != null)
					{
						if (_removeAllBlockingDependencies != true)
						{
							return false;
						}
					}
					else if (!ConfirmRemoveDependencyOnLeveling(link.FromActivity.Title,
								 link.ToActivity.Title))
					{
						return false;
					}

					GanttModel.Dependencies.Remove(link);
					SetStartTime(toActivity, start);
				}
			}

			return true;
		}

        #endregion
    }
}

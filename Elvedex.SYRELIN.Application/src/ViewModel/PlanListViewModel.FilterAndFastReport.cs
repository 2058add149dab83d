/*
 * Rebuilds the plan list for the current navigation state, narrows it by a text filter on one
 * chosen column, and opens a report designer on request. FilterPlansAsync first saves its
 * arguments into view-model state (NameFilterState, FilterColumn, FilterColumnGuid). It then loads
 * the rows for NavigationState into FiltredProjects, and only after that applies the text filter,
 * so saved state from earlier calls is reused when arguments are omitted. OpenFastReport runs the
 * options dialog, report creation, the designer and cleanup in that order, toggling
 * CanOpenFastReport and IsBusy around them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.Common.Annotations;
using Elvedex.Common.Collection;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.ViewModel.FastReport;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Controls;
using Elvedex.SYRELIN.Data.Models;

// ReSharper disable once CheckNamespace
namespace Elvedex.SYRELIN.Application.ViewModel
{
    public partial class PlanListViewModel : NavigationTargetViewModel, IHaveCancellableActivities, IDisposable
    {
        #region Filtration barplan properties

        /// <summary>
        /// All arguments are optional and omitted ones keep the values saved by a previous call, so
        /// a call with no arguments reloads the list and reapplies the last filter.
        /// </summary>
        public async Task FilterPlansAsync(object filterColumn = null, string nameFilterState = null, Guid customColumnGuid = default(Guid))
        {
            if (filterColumn is PlanListColumnType)
            {
                PlanListColumnType filterBy = (PlanListColumnType)filterColumn;
                // Choosing a real column clears the text of the first search-command item; None
                // leaves that text as it is.
                if (filterBy != PlanListColumnType.None)
                {
                    var firstOrDefault = _searchFilterCommand?.Items?.FirstOrDefault();
                    if (firstOrDefault != null)
                        ((PlanListSearchCommandViewModel)firstOrDefault).Text = string.Empty;
                }
            }
            // Only null keeps the previous text; an empty string replaces it and so switches the
            // text filter off below.
            if (!(nameFilterState is null))
                NameFilterState = nameFilterState;

            // The empty Guid means the column Guid was not given, so the one from a previous call
            // stays; it is used only by the CustomFields case.
            if (!(customColumnGuid == default(Guid)))
                FilterColumnGuid = customColumnGuid;

            if (filterColumn is PlanListColumnType)
            {
                FilterColumn = (PlanListColumnType)filterColumn;
            }

            ObservableCollection<ShortPlanViewModel> projects;
            // Every listed case refills FiltredProjects from a fresh load before text filtering,
            // so filters from earlier calls do not stack.
            switch (NavigationState)
            {
                case PlanListNavigationState.Templates:
                    projects = await GetTemplatesAsync();
                    FiltredProjects = FilterByCreator(projects).ToList();
                    break;

                case PlanListNavigationState.Plans:
                    // Plans are loaded and narrowed by FilterPlansByStateAsync instead of by
                    // FilterByCreator as in the other states.
                    await FilterPlansByStateAsync();
                    break;

                case PlanListNavigationState.Arhived:
                    projects = await GetArchivedPlansAsync();
                    FiltredProjects = FilterByCreator(projects).ToList();
                    break;

                case PlanListNavigationState.Deleted:
                    projects = await GetDeletedPlansAsync();
                    FiltredProjects = FilterByCreator(projects).ToList();
                    break;

                // Any other state has no list in this view.
                default:
                    // The message is the localized text chosen by ResourceHelper followed by the
                    // unhandled NavigationState value.
                    throw new ArgumentException($"{ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanNavigationArgumentException, Ru.SYRELIN.Localization.Properties.Resources.PlanNavigationArgumentExceptionNetwork)} {NavigationState}");
            }
            // Matching is a case-insensitive substring test made by upper-casing both sides: with
            // NameFilterState "pro", PlanName "Project A" becomes "PROJECT A", contains "PRO", and
            // the row is kept.
            if (!string.IsNullOrEmpty(NameFilterState))
            {
                try
                {
                    switch (FilterColumn)
                    {
                        case PlanListColumnType.PlanName:
                            FiltredProjects = FiltredProjects?.Where(x => x?.PlanName.ToUpper().Contains(NameFilterState.ToUpper()) == true).ToList();
                            break;
                        case PlanListColumnType.BaseStartTime:
                            // Dates, durations and numbers are matched against their default
                            // ToString text, which follows the current culture, so the typed
                            // fragment must match that format.
                            FiltredProjects = FiltredProjects?.Where(x => x.BaseStartTime.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;

                        case PlanListColumnType.BaseEndTime:
                            FiltredProjects = FiltredProjects?.Where(x => x.BaseEndTime.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;

                        case PlanListColumnType.DurationPlaned:
                            FiltredProjects = FiltredProjects?.Where(x => x.BaseDuration.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;

                        case PlanListColumnType.TasksStartTime:
                            FiltredProjects = FiltredProjects?.Where(x => x.TasksStartTime.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;

                        case PlanListColumnType.TasksEndTime:
                            FiltredProjects = FiltredProjects?.Where(x => x.TasksEndTime.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;

                        case PlanListColumnType.TasksDuration:
                            FiltredProjects = FiltredProjects?.Where(x => x.TasksDuration.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;
                        case PlanListColumnType.Project:
                            FiltredProjects = FiltredProjects?.Where(x => x?.Project.FullName.ToUpper().Contains(NameFilterState.ToUpper()) == true).ToList();
                            break;
                        case PlanListColumnType.Author:
                            // Rows with no author give null, fail the == true test and are
                            // dropped.
                            FiltredProjects = FiltredProjects?.Where(x => x?.Autor?.Name.ToUpper().Contains(NameFilterState.ToUpper()) == true).ToList();
                            break;
                        case PlanListColumnType.Responsible:
                            FiltredProjects = NameFilterState != string.Empty ?
                                FiltredProjects?.Where(x => x?.Responsible != null && x.Responsible.Name.ToUpper().Contains(NameFilterState.ToUpper())).ToList() :
                                FiltredProjects?.ToList();
                            break;
                        case PlanListColumnType.ComplitePercent:
                            // Rows without a percent value are left out, as PaidCost rows are
                            // below.
                            FiltredProjects = FiltredProjects?.Where(x => x.ComplitePercent != null && x.ComplitePercent.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;
                        case PlanListColumnType.ProjectRealStartTime:
                            FiltredProjects = FiltredProjects?.Where(x => x.ProjectRealStartTime.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;
                        case PlanListColumnType.ProjectRealEndTime:
                            FiltredProjects = FiltredProjects?.Where(x => x.ProjectRealEndTime.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;
                        case PlanListColumnType.PlannedCost:
                            FiltredProjects = FiltredProjects?.Where(x => x.PlannedCost.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;
                        case PlanListColumnType.PaidCost:
                            // Rows without a paid cost are left out.
                            FiltredProjects = FiltredProjects?.Where(x => x.PaidCost != null && x.PaidCost.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;
                        case PlanListColumnType.BaseEffort:
                            FiltredProjects = FiltredProjects?.Where(x => x.BaseEffort.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;
                        case PlanListColumnType.Priority:
                            FiltredProjects = FiltredProjects?.Where(x => x.Priority.ToString().ToUpper().Contains(NameFilterState.ToUpper())).ToList();
                            break;
                        case PlanListColumnType.CustomFields:
                            // A row is kept when any of its custom fields has the chosen
                            // FilterColumnGuid and a non-null value whose text contains the
                            // filter. For example, with filter "ph" a row whose field for that
                            // Guid holds "Alpha" gives "ALPHA", which contains "PH", so the row
                            // stays. Fields belonging to other columns are ignored.
                            FiltredProjects = FiltredProjects?.Where(x => x.CustomFields.Any(y => y.GuidId == FilterColumnGuid && y.Model.Value?.ToString().ToUpper().Contains(NameFilterState.ToUpper()) == true)).ToList();
                            break;
                    }
                    // Custom field lists are refreshed against PlanCustomFields on this path only,
                    // that is, when a text filter is in effect.
                    if (FiltredProjects != null)
                    {
                        foreach (var project in FiltredProjects)
                            project?.UpdateCustomFieldList(PlanCustomFields);
                    }
                }
                catch (ArgumentNullException exception)
                {
                    // The exception is passed to ErrorHandler instead of propagating.
                    // FiltredProjects keeps the list it held before the failing Where, because
                    // that assignment never completed.
                    ErrorHandler.HandleError(exception);
                }
            }
        }

        #endregion

        #region Barplan Invoke fast report

        #region TestReports

        /// <summary>
        /// Открыть диалог FastReport
        /// </summary>
        /// <returns></returns>
        public async Task OpenFastReport()
        {
            // The report is declared outside the try so the outer finally can release it whether
            // design succeeds, throws or the dialog is cancelled.
            global::FastReport.Report report = null;
            try
            {
                // The flag stays false for the whole operation and is set back only in the outer
                // finally, so anything bound to it can refuse a second request until cleanup
                // finishes.
                CanOpenFastReport = false;
                try
                {
                    FastReportOptions options = new FastReportOptions();
                    var dialog = new FastReportDialog(options);
                    // Only a true result builds a report. A false or null result leaves report
                    // null, which skips Design and the release of the report.
                    if (Helper.LaunchDialog(dialog) == true)
                    {
                        IsBusy = true;
                        report = await FastReportHelper.CreateReportAsync(Services, options);
                    }
                }
                finally
                {
                    // This inner finally clears the busy flag before the designer opens, and also
                    // when report creation throws.
                    IsBusy = false;
                }
                // The outer finally, and with it all cleanup, runs only after Design returns.
                report?.Design();

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Pages and child objects are cleared before Clear, Delete and Dispose run, and
                // the local reference is then set to null.
                if (report != null)
                {
                    report.Pages?.Clear();
                    report?.ChildObjects?.Clear();
                    report.Clear();
                    report.Delete();
                    report.Dispose();
                    report = null;
                }
                // The data set is released on every path, including a cancelled dialog, before
                // CanOpenFastReport is set back to true.
                FastReportHelper.DisposeDataSet();
                CanOpenFastReport = true;
            }
        }
        #endregion

        #endregion
    }
}

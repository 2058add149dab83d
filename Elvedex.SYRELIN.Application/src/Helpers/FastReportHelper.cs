/*
 * Builds a FastReport report over a DataSet of plans, their tasks, journal records, payments,
 * acceptance certificates and all cached resources. CreateReportAsync passes the service provider
 * and options to GetDataSetAsync, which stores them in static fields. AddTablesAsync then creates
 * and fills the tables for each plan category through AddRowsToTablesAsync, and SetRelations links
 * them by key columns. CreateReport registers every table with a new one-page report. The static
 * options, services and last DataSet are shared by these methods, so they must be set before
 * tables are added, and each new build disposes the DataSet handed out by the previous one. The
 * option flags decide which tables and relations exist, and the current user's finance and
 * custom-field permissions decide whether money values and custom-field columns are filled.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using FastReport;
using FastReport.Utils;

using Microsoft.Extensions.DependencyInjection;

using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.FastReport;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.Helpers
{
    public static class FastReportHelper
    {
        #region Поля

        /// <summary>
        /// Read by every table-building step below. It is replaced on each GetDataSetAsync call,
        /// with FastReportOptions.EmptyOptions when no options are given, and it keeps that value
        /// until the next call.
        /// </summary>
        private static FastReportOptions _options = FastReportOptions.EmptyOptions;

        /// <summary>
        /// These services are resolved from the provider in GetDataSetAsync and used later by
        /// AddTablesAsync and AddRowsToTablesAsync. GetService returns null for a service that is
        /// not registered, and the first use of that field would then throw.
        /// </summary>
        private static IPlanService _planService;
        private static ITaskJournalDataSource _taskJournalDataSource;
        private static ITaskRecordService _taskRecordService;
        private static IProjectService _projectService;
        /// <summary>
        /// Holds the most recent DataSet handed out, so that the next build or an explicit
        /// DisposeDataSet call can release it.
        /// </summary>
        private static DataSet _lastDataSet;

        #endregion

        #region Методы

        #region Создание отчета

        ///<summary>Метод, создающий отчет библиотеки FastReport</summary>
        ///<returns>Отчет библиотеки FastReport</returns>
        public static async Task<Report> CreateReportAsync(IServiceProvider services, FastReportOptions options = null) {
            try {
                // GetDataSetAsync fills the static options and services and returns the finished
                // DataSet. Only then is the layout built around it, so every table and relation
                // already exists when it is registered.
                return CreateReport(await GetDataSetAsync(services, options));
            }
            #region Catch: Exception

            catch(Exception) {
                throw;
            }

            #endregion
        }

        /// <summary>
        /// Builds a bare layout around an existing DataSet: one page named MainPage with a title
        /// band, a page header, a single data band and a page footer. Heights are given through
        /// Units.Centimeters, for example 1 cm for the title and 0.5 cm for the footer. No text
        /// objects are created, so the bands show nothing until text objects are added to them.
        /// </summary>
        public static Report CreateReport(DataSet dataSet) {
            // Runs first so that the FastReport locale is loaded before this report uses any
            // FastReport strings.
            SetLocalization();

            Report report = new Report();

            ReportPage page = new ReportPage();
            // Each report object gets a unique name because FastReport tells objects apart by
            // name. The page is renamed to MainPage afterwards.
            page.CreateUniqueName();
            report.Pages.Add(page);
            page.Name = "MainPage";
            
            page.ReportTitle = new ReportTitleBand();
            page.ReportTitle.CreateUniqueName();
            page.ReportTitle.Height = 1f * Units.Centimeters;
            
            page.PageHeader = new PageHeaderBand();
            page.PageHeader.CreateUniqueName();
            page.PageHeader.Height = 0.75f * Units.Centimeters;

            // The whole DataSet is registered first, and then each table is registered under its
            // own name and enabled so the report can use it. A table added to the DataSet after
            // this point would not be registered.
            report.RegisterData(dataSet);

            foreach(DataTable templateTable in dataSet.Tables) {
                report.RegisterData(templateTable, templateTable.TableName);
                report.GetDataSource(templateTable.TableName).Enabled = true;
            }

            DataBand data = new DataBand();
            page.Bands.Clear();
            page.Bands.Add(data);
            data.CreateUniqueName();
            // The band is bound to the data source registered under the DataSet's own name, which
            // GetDataSetAsync sets to "DataSet".
            data.DataSource = report.GetDataSource(dataSet.DataSetName);
            data.Height = 2f * Units.Centimeters;

            page.PageFooter = new PageFooterBand();
            page.PageFooter.CreateUniqueName();
            page.PageFooter.Height = 0.5f * Units.Centimeters;

            return report;
        }

        /// <summary>
        /// Only the ru-RU IETF tag loads a locale file, read as a manifest resource stream from the
        /// Ru.SYRELIN.Localization assembly. Any other culture, including a neutral ru, leaves the
        /// FastReport locale as it was.
        /// </summary>
        private static void SetLocalization() {
            string isoLang = CultureInfo.CurrentCulture.IetfLanguageTag;

            switch (isoLang) {
            case "ru-RU":
                Res.LoadLocale(Assembly.Load("Ru.SYRELIN.Localization").GetManifestResourceStream("Ru.SYRELIN.Localization." + "FastReportLocal." + "Russian.frl"));
                break;
            }            
        }

        #endregion

        #region DataSet

        /// <summary>
        /// Stores the options and resolves four services into the static fields; passing no view
        /// model makes AddTablesAsync use the navigation plan list. The previous DataSet is
        /// disposed only after the new one is fully built, so an exception while adding tables
        /// leaves _lastDataSet unchanged, although the options and services are already replaced.
        /// </summary>
        private static async Task<DataSet> GetDataSetAsync(IServiceProvider services, FastReportOptions options = null) {
            _options = options ?? FastReportOptions.EmptyOptions;

            _planService = services.GetService<IPlanService>();
            _taskJournalDataSource = services.GetService<ITaskJournalDataSource>();
            _taskRecordService = services.GetService<ITaskRecordService>();
            _projectService = services.GetService<IProjectService>();

            // CreateReport looks up the data band's source under this DataSetName.
            DataSet dataSet = new DataSet { DataSetName = "DataSet" };
            await AddTablesAsync(dataSet);
            DisposeDataSet();
            _lastDataSet = dataSet;

            return _lastDataSet;
        }

        /// <summary>
        /// Variant for a given plan list view model. The options are reset to empty, and the view
        /// model loads its actual plans info before any table is built. It is then passed on, so
        /// AddTablesAsync does not refresh it. Only three services are resolved here, so
        /// _taskRecordService keeps whatever an earlier call set.
        /// </summary>
        internal static async Task<DataSet> GetDataSetAsync(IServiceProvider services, PlanListViewModel planListViewModel) {
            _options = FastReportOptions.EmptyOptions;

            _planService = services.GetService<IPlanService>();
            _taskJournalDataSource = services.GetService<ITaskJournalDataSource>();
            _projectService = services.GetService<IProjectService>();
            await planListViewModel.LoadActualPlansInfoAsync();

            DataSet dataSet = new DataSet { DataSetName = "DataSet" };
            await AddTablesAsync(dataSet, planListViewModel);
            DisposeDataSet();
            _lastDataSet = dataSet;

            return _lastDataSet;
        }

        /// <summary>
        /// Does nothing when no DataSet is held. Otherwise it clears the rows, disposes the DataSet
        /// and drops the reference, then forces a garbage collection. A DataSet returned by an
        /// earlier build is therefore emptied by the next build or by this call, and callers must
        /// not keep using it.
        /// </summary>
        public static void DisposeDataSet() {
            if(_lastDataSet == null)
                return;

            _lastDataSet.Clear();
            _lastDataSet.Dispose();
            _lastDataSet = null;
            GC.Collect();
        }

        #region AddTables

        /// <summary>
        /// Fills the DataSet in a fixed order: first the resource table, then five tables per
        /// category (actual, archived, deleted), and last the relations. The five tables are always
        /// created and filled, but they are added to the DataSet only when their option flags
        /// allow. The flags tested here must match those in SetRelations, because a relation over a
        /// table that was not added finds null when it looks the table up by name, and then throws.
        /// </summary>
        private static async Task AddTablesAsync(DataSet dataSet, PlanListViewModel planListViewModel = null) {
            // Without a view model the navigation plan list is used, and it is refreshed first so
            // that its plan collections are current.
            if(planListViewModel == null) {
                planListViewModel = NavigationManager.Instance.PlanList;
                await planListViewModel.RefreshAsync();
            }

            // Added before any plan table, so its ResourceId column exists as the parent for every
            // initiator, responsible, resource and author relation.
            AddResourceTable(Ru.SYRELIN.Localization.Properties.Resources.Resources1, dataSet);

            if(_options.MustAddActualPlans) {
                // The five actual tables take their names from localization resources.
                // SetRelations looks the tables up by the same names, so both places must stay in
                // step.
                DataTable actualPlanTable = CreatePlansTable(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrActualPlans, Ru.SYRELIN.Localization.Properties.Resources.FrActualPlansNetwork), planListViewModel);
                DataTable actualTasksTable = CreateTasksTable(Ru.SYRELIN.Localization.Properties.Resources.FrActualTasks);
                DataTable actualJournalTable = CreateJournalTable(Ru.SYRELIN.Localization.Properties.Resources.FrActualJournal);
                DataTable actualPlanPaymentsTable = CreatePlanPaymentsTable(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrActualPlanPayments, Ru.SYRELIN.Localization.Properties.Resources.FrActualPlanPaymentsNetwork));
                DataTable actualAcceptanceCertificatesTable = CreatePlanAcceptanceCertificatesTable(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrActualAcceptanceCertificates, Ru.SYRELIN.Localization.Properties.Resources.FrActualAcceptanceCertificatesNetwork));

                // Actual plans come from the static PlanListViewModel.ActualPlans. Finished plans
                // are then appended to the same five tables, so both kinds appear together.
                // Because the plan table is keyed by plan id, each plan id may occur only once
                // across the two lists.
                await AddRowsToTablesAsync(actualPlanTable, actualTasksTable, actualJournalTable, actualPlanPaymentsTable, actualAcceptanceCertificatesTable,
                    PlanListViewModel.ActualPlans, planListViewModel);

                ObservableCollection<ShortPlanViewModel> finishedPlans = await planListViewModel.GetFinishedPlansAsync();
                await AddRowsToTablesAsync(actualPlanTable, actualTasksTable, actualJournalTable, actualPlanPaymentsTable, actualAcceptanceCertificatesTable,
                    finishedPlans, planListViewModel);

                // Journal records are fetched for the option date range and every cached resource.
                // Only records with positive effort and an empty plan id are kept, so a record of
                // 2 hours with PlanId equal to Id.Empty is added and one with 0 hours is not. They
                // go into the actual journal table with a null task id, so the task-to-journal
                // relation links them to no task.
                if(_options.IncludeJournals) {
                    foreach(TaskJournalRecord taskJournalRecord in (await _taskRecordService.GetJournalRecordsForDate(_options.StartDate, _options.EndDate, ResourceCache.AllResourcesList.Select(res => res.ResourceId))).Where(
                        x => x.RealEffortHours > 0 && x.PlanId == Id.Empty).ToList()) {
                        actualJournalTable.Rows.Add(
                            taskJournalRecord.Id.Value,
                            taskJournalRecord.RecordDate,
                            taskJournalRecord.AddingDate,
                            taskJournalRecord.RealEffortHours,
                            taskJournalRecord.ComplitePercent,
                            taskJournalRecord.Description,
                            SafetyAddResource(taskJournalRecord.RecordCreatorId),
                            null
                        );
                    }
                }

                // The plan table is always added for its category. The task table needs
                // IncludeActivities, and the journal table needs both IncludeActivities and
                // IncludeJournals. Journal rows filled while activities are off are therefore
                // dropped together with their table.
                dataSet.Tables.Add(actualPlanTable);

                if(_options.IncludeActivities) {
                    dataSet.Tables.Add(actualTasksTable);

                    if(_options.IncludeJournals)
                        dataSet.Tables.Add(actualJournalTable);
                }

                if(_options.IncludePayments)
                    dataSet.Tables.Add(actualPlanPaymentsTable);

                if(_options.IncludeAcceptanceCertificates)
                    dataSet.Tables.Add(actualAcceptanceCertificatesTable);
            }

            // Same steps as the actual block, but only for archived plans and without the journal
            // records that are not tied to a plan.
            if(_options.MustAddArchivedPlans) {
                DataTable archivePlanTable = CreatePlansTable(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlansNetwork), planListViewModel);
                DataTable archiveTasksTable = CreateTasksTable(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedTasks);
                DataTable archiveJournalTable = CreateJournalTable(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedJournal);
                DataTable archivePlanPaymentsTable = CreatePlanPaymentsTable(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlanPayments, Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlanPaymentsNetwork));
                DataTable archiveAcceptanceCertificatesTable = CreatePlanAcceptanceCertificatesTable(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedAcceptanceCertificates, Ru.SYRELIN.Localization.Properties.Resources.FrArchivedAcceptanceCertificatesNetwork));

                ObservableCollection<ShortPlanViewModel> archivedPlans = await planListViewModel.GetArchivedPlansAsync();
                await AddRowsToTablesAsync(archivePlanTable, archiveTasksTable, archiveJournalTable, archivePlanPaymentsTable,
                    archiveAcceptanceCertificatesTable, archivedPlans, planListViewModel);

                dataSet.Tables.Add(archivePlanTable);

                if(_options.IncludeActivities) {
                    dataSet.Tables.Add(archiveTasksTable);

                    if(_options.IncludeJournals)
                        dataSet.Tables.Add(archiveJournalTable);
                }

                if(_options.IncludePayments)
                    dataSet.Tables.Add(archivePlanPaymentsTable);

                if(_options.IncludeAcceptanceCertificates)
                    dataSet.Tables.Add(archiveAcceptanceCertificatesTable);
            }

            // Same steps again for deleted plans, with the same option flags.
            if(_options.MustAddRemovedPlans) {
                DataTable deletedPlanTable = CreatePlansTable(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlansNetwork), planListViewModel);
                DataTable deletedTasksTable = CreateTasksTable(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedTasks);
                DataTable deletedJournalTable = CreateJournalTable(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedJournal);
                DataTable deletedPlanPaymentsTable = CreatePlanPaymentsTable(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlanPayments, Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlanPaymentsNetwork));
                DataTable deletedAcceptanceCertificatesTable = CreatePlanAcceptanceCertificatesTable(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedAcceptanceCertificates, Ru.SYRELIN.Localization.Properties.Resources.FrDeletedAcceptanceCertificatesNetwork));

                ObservableCollection<ShortPlanViewModel> deletedPlans = await planListViewModel.GetDeletedPlansAsync();
                await AddRowsToTablesAsync(deletedPlanTable, deletedTasksTable, deletedJournalTable, deletedPlanPaymentsTable,
                    deletedAcceptanceCertificatesTable, deletedPlans, planListViewModel);

                dataSet.Tables.Add(deletedPlanTable);

                if(_options.IncludeActivities) {
                    dataSet.Tables.Add(deletedTasksTable);

                    if(_options.IncludeJournals)
                        dataSet.Tables.Add(deletedJournalTable);
                }

                if(_options.IncludePayments)
                    dataSet.Tables.Add(deletedPlanPaymentsTable);

                if(_options.IncludeAcceptanceCertificates)
                    dataSet.Tables.Add(deletedAcceptanceCertificatesTable);
            }

            // Runs last so that every table a relation refers to is already in the DataSet with
            // all its rows.
            SetRelations(dataSet);
        }

        /// <summary>
        /// Adds named relations between tables, using the same option flags as AddTablesAsync.
        /// Adding a relation this way also creates a unique constraint on the parent column and a
        /// foreign key on the child column, and it checks the rows already present. Every non-null
        /// child value must exist in the parent, which is why resource ids pass through
        /// SafetyAddResource and journal rows carry either a task's GuidId or null.
        /// </summary>
        private static void SetRelations(DataSet dataSet) {
            if(_options.MustAddActualPlans) {
                // Links the resource table to the plan initiator and responsible columns. Both
                // child columns are strings that hold the serialized ResourceId written by
                // SafetyAddResource, or DBNull.
                dataSet.Relations.Add("ActualPlanInitiator",
                    dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                    dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrActualPlans, Ru.SYRELIN.Localization.Properties.Resources.FrActualPlansNetwork)].Columns[Ru.SYRELIN.Localization.Properties.Resources.InitiatorId]);
                dataSet.Relations.Add("ActualPlanResponsible",
                    dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                    dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrActualPlans, Ru.SYRELIN.Localization.Properties.Resources.FrActualPlansNetwork)].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResponsibleId]);

                if(_options.IncludeActivities) {
                    // Links each plan to its tasks by plan id, then links the resource table to
                    // each task's initiator and main resource. Every task's plan id must therefore
                    // exist in the plan table.
                    dataSet.Relations.Add("ActualWorkLinks",
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrActualPlans, Ru.SYRELIN.Localization.Properties.Resources.FrActualPlansNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)],
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrActualTasks].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)]);
                    dataSet.Relations.Add("ActualTasksInitiator",
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrActualTasks].Columns[Ru.SYRELIN.Localization.Properties.Resources.InitiatorId]);
                    dataSet.Relations.Add("ActualTasksResource",
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrActualTasks].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId]);

                    if(_options.IncludeJournals) {
                        // Journal rows written for a task carry that task's newly assigned GuidId.
                        // Plan-level records and records without a plan carry null, so they stay
                        // unlinked.
                        dataSet.Relations.Add("ActualTaskJournal",
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrActualTasks].Columns[Ru.SYRELIN.Localization.Properties.Resources.WorkId],
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrActualJournal].Columns[Ru.SYRELIN.Localization.Properties.Resources.WorkId]);
                        dataSet.Relations.Add("ActualJournalAuthor",
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrActualJournal].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId]);
                    }
                }

                // Payments and certificates link to plans by plan id. These tables stay empty when
                // the user cannot read finances, and the constraint then holds with no rows to
                // check.
                if(_options.IncludePayments)
                    dataSet.Relations.Add("ActualPaymentsLinks",
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrActualPlans, Ru.SYRELIN.Localization.Properties.Resources.FrActualPlansNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)],
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrActualPlanPayments, Ru.SYRELIN.Localization.Properties.Resources.FrActualPlanPaymentsNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)]);

                if(_options.IncludeAcceptanceCertificates)
                    dataSet.Relations.Add("ActualAcceptanceCertificatesLinks",
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrActualPlans, Ru.SYRELIN.Localization.Properties.Resources.FrActualPlansNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)],
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrActualAcceptanceCertificates, Ru.SYRELIN.Localization.Properties.Resources.FrActualAcceptanceCertificatesNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)]);
            }

            // The archived relations mirror the actual ones under different names, because
            // relation names must be unique within one DataSet and all three categories can be
            // present at once.
            if(_options.MustAddArchivedPlans) {
                dataSet.Relations.Add("ArchivedPlanInitiator",
                    dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                    dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlansNetwork)].Columns[Ru.SYRELIN.Localization.Properties.Resources.InitiatorId]);
                dataSet.Relations.Add("ArchivedPlanResponsible",
                    dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                    dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlansNetwork)].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResponsibleId]);

                if(_options.IncludeActivities) {
                    dataSet.Relations.Add("ArhivedWorkLinks",
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlansNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)],
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrArchivedTasks].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)]);
                    dataSet.Relations.Add("ArchiveTasksInitiator",
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrArchivedTasks].Columns[Ru.SYRELIN.Localization.Properties.Resources.InitiatorId]);
                    dataSet.Relations.Add("ArchiveTasksResource",
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrArchivedTasks].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId]);

                    if(_options.IncludeJournals) {
                        dataSet.Relations.Add("ArchivedTaskJournal",
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrArchivedTasks].Columns[Ru.SYRELIN.Localization.Properties.Resources.WorkId],
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrArchivedJournal].Columns[Ru.SYRELIN.Localization.Properties.Resources.WorkId]);
                        dataSet.Relations.Add("ArchivedJournalAuthor",
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrArchivedJournal].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId]);
                    }
                }

                if(_options.IncludePayments)
                    dataSet.Relations.Add("ArhivedPaymentsLinks",
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlansNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)],
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlanPayments, Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlanPaymentsNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)]);

                if(_options.IncludeAcceptanceCertificates)
                    dataSet.Relations.Add("ArhivedAcceptanceCertificatesLinks",
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrArchivedPlansNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)],
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrArchivedAcceptanceCertificates, Ru.SYRELIN.Localization.Properties.Resources.FrArchivedAcceptanceCertificatesNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)]);
            }

            // Relations for deleted plans, following the same pattern and conditions as the two
            // blocks above.
            if(_options.MustAddRemovedPlans) {
                dataSet.Relations.Add("DeletedPlanInitiator", 
                    dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId], 
                    dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlansNetwork)].Columns[Ru.SYRELIN.Localization.Properties.Resources.InitiatorId]);
                dataSet.Relations.Add("DeletedPlanResponsible",
                    dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                    dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlansNetwork)].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResponsibleId]);
                if(_options.IncludeActivities) {
                    dataSet.Relations.Add("DeletedWorkLinks",
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlansNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)],
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrDeletedTasks].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)]);
                    dataSet.Relations.Add("DeletedTasksInitiator",
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrDeletedTasks].Columns[Ru.SYRELIN.Localization.Properties.Resources.InitiatorId]);
                    dataSet.Relations.Add("DeletedTasksResource",
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                        dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrDeletedTasks].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId]);
                    if(_options.IncludeJournals) {
                        dataSet.Relations.Add("DeletedTaskJournal",
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrDeletedTasks].Columns[Ru.SYRELIN.Localization.Properties.Resources.WorkId],
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrDeletedJournal].Columns[Ru.SYRELIN.Localization.Properties.Resources.WorkId]);
                        dataSet.Relations.Add("DeletedJournalAuthor",
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.Resources1].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId],
                            dataSet.Tables[Ru.SYRELIN.Localization.Properties.Resources.FrDeletedJournal].Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId]);
                    }
                }

                if(_options.IncludePayments) {
                    dataSet.Relations.Add("DeletedPaymentsLinks",
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlansNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)],
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlanPayments, Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlanPaymentsNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)]);
                }

                if(_options.IncludeAcceptanceCertificates)
                    dataSet.Relations.Add("DeletedAcceptanceCertificatesLinks",
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlans, Ru.SYRELIN.Localization.Properties.Resources.FrDeletedPlansNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)],
                        dataSet.Tables[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.FrDeletedAcceptanceCertificates, Ru.SYRELIN.Localization.Properties.Resources.FrDeletedAcceptanceCertificatesNetwork)].Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)]);
            }
        }

        #region Create table

        /// <summary>
        /// Creates the plan schema: a Guid key on the plan id, then text, date, cost, resource-id,
        /// state, project, effort and priority columns. When the user may read custom fields, one
        /// column per plan custom field follows.
        /// </summary>
        private static DataTable CreatePlansTable(string tableName, PlanListViewModel planListViewModel) {
            DataTable planTable = new DataTable(tableName);

            planTable.Columns.Add(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork), typeof(Guid));
            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.NameHeader, typeof(string));

            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.BaseStartHeader, typeof(DateTime));
            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.BaseEndHeader, typeof(DateTime));
            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.StartDateHeader, typeof(DateTime));
            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.EndDateHeader, typeof(DateTime));
            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.BaseCostHeader, typeof(double));
            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.CostHeader, typeof(double));

            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.InitiatorId, typeof(string));
            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.ResponsibleId, typeof(string));
            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.StateHeader, typeof(string));
            planTable.Columns.Add(ResourceHelper.ProjectToProjectStructure(Ru.SYRELIN.Localization.Properties.Resources.ProjectHeader, Ru.SYRELIN.Localization.Properties.Resources.ProjectStructureHeader), typeof(string));
            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.BaseEffortHeader, typeof(TimeSpan));
            planTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.PriorityHeader, typeof(int));

            // Passing true makes this a primary key, which also makes the column unique and
            // non-null. A duplicate or missing plan id therefore makes Rows.Add throw.
            planTable.Constraints.Add("PK_Plan", planTable.Columns[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)], true);
            
            // These columns are marked to accept DBNull, which matches the cells
            // AddRowsToTablesAsync leaves unset when a date or a known resource is missing.
            planTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.BaseStartHeader].AllowDBNull = true;
            planTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.BaseEndHeader].AllowDBNull = true;
            planTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.StartDateHeader].AllowDBNull = true;
            planTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.EndDateHeader].AllowDBNull = true;
            planTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.InitiatorId].AllowDBNull = true;
            planTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.ResponsibleId].AllowDBNull = true;

            // Custom field columns come after the fixed ones. Each is named by the field's Guid
            // string and takes the field's display name as its caption.
            AddCustomFieldsToPlanTable(planTable, planListViewModel);

            return planTable;
        }

        /// <summary>
        /// Task schema keyed by WorkId. The plan id column has the same name as the plan table's
        /// key so SetRelations can join them, and ParentWorkId is a string column that receives the
        /// parent's Guid. Custom field columns are added later, plan by plan, by
        /// AddCustomFieldsToTaskTable.
        /// </summary>
        private static DataTable CreateTasksTable(string tableName) {
            DataTable taskTable = new DataTable(tableName);

            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.WorkId, typeof(Guid));
            taskTable.Columns.Add(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork), typeof(Guid));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.NameHeader, typeof(string));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.PriorityHeader, typeof(int));

            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.EffortHeader, typeof(TimeSpan));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.StartHeader, typeof(DateTime));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.EndHeader, typeof(DateTime));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.DurationHeader, typeof(TimeSpan));

            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.InitiatorId, typeof(string));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.ResourceId, typeof(string));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.CompleteHeader1, typeof(double));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.ManualCostHeader, typeof(decimal));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.CostHeader, typeof(double));

            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.ActualStartHeader, typeof(DateTime));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.ActualEndHeader, typeof(DateTime));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.ActualEffortHeader, typeof(TimeSpan));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.RealCostHeader, typeof(double));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.ManualRealCostHeader, typeof(double));

            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.ParentWorkId, typeof(string));
            taskTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.WorkDescription, typeof(string));

            taskTable.Constraints.Add("PK_Task", taskTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.WorkId], true);

            // Marked to accept DBNull for the values AddRowsToTablesAsync may store as DBNull:
            // missing actual dates or effort, unknown resources and tasks without a parent.
            taskTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.StartHeader].AllowDBNull = true;
            taskTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.EndHeader].AllowDBNull = true;
            taskTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.ActualStartHeader].AllowDBNull = true;
            taskTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.ActualEndHeader].AllowDBNull = true;
            taskTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.ActualEffortHeader].AllowDBNull = true;
            taskTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.InitiatorId].AllowDBNull = true;
            taskTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId].AllowDBNull = true;
            taskTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.ParentWorkId].AllowDBNull = true;

            return taskTable;
        }

        /// <summary>
        /// Journal schema with no primary key. WorkId is a Guid matching the task table's key and
        /// is left null for records that are not tied to a task.
        /// </summary>
        private static DataTable CreateJournalTable(string tableName) {
            DataTable journalTable = new DataTable(tableName) {
                Columns = {
                    { Ru.SYRELIN.Localization.Properties.Resources.NumberHeader, typeof(Guid) },
                    { Ru.SYRELIN.Localization.Properties.Resources.RecordDate, typeof(DateTime) },
                    { Ru.SYRELIN.Localization.Properties.Resources.AddingDate, typeof(DateTime) },
                    { Ru.SYRELIN.Localization.Properties.Resources.ActualEffortHeader, typeof(int) },
                    { Ru.SYRELIN.Localization.Properties.Resources.CompleteHeader1, typeof(int) },
                    { Ru.SYRELIN.Localization.Properties.Resources.DescriptionHeader1, typeof(string) },
                    { Ru.SYRELIN.Localization.Properties.Resources.ResourceId, typeof(string) },
                    { Ru.SYRELIN.Localization.Properties.Resources.WorkId, typeof(Guid) }
                }
			};

            journalTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.RecordDate].AllowDBNull = true;
            journalTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.AddingDate].AllowDBNull = true;

            return journalTable;
        }

        /// <summary>
        /// Payment rows hold a plan id for the relation, a date, a sum and a remark. There is no
        /// key, so a plan may have any number of payments.
        /// </summary>
        private static DataTable CreatePlanPaymentsTable(string nameTable) {
            return new DataTable(nameTable) {
                Columns = {
                    { ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork), typeof(Guid) },
                    { Ru.SYRELIN.Localization.Properties.Resources.Date, typeof(DateTime) },
                    { Ru.SYRELIN.Localization.Properties.Resources.Sum, typeof(double) },
                    { Ru.SYRELIN.Localization.Properties.Resources.RemarkHeader, typeof(string) }
                }
            };
        }

        /// <summary>
        /// Certificate rows hold a plan id for the relation, a date, a string number, a sum and a
        /// remark, again with no key.
        /// </summary>
        private static DataTable CreatePlanAcceptanceCertificatesTable(string nameTable) {
            return new DataTable(nameTable) {
                Columns = {
                    { ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork), typeof(Guid) },
                    { Ru.SYRELIN.Localization.Properties.Resources.Date, typeof(DateTime) },
                    { Ru.SYRELIN.Localization.Properties.Resources.Num, typeof(string) },
                    { Ru.SYRELIN.Localization.Properties.Resources.Sum, typeof(double) },
                    { Ru.SYRELIN.Localization.Properties.Resources.RemarkHeader, typeof(string) }

                }
            };
        }


        /// <summary>
        /// Adds one column per plan custom field, named by its Guid and captioned with its name.
        /// Double fields get double columns and every other type gets a string column. When a Guid
        /// occurs more than once in the plan and one of the copies is a String field, the Double
        /// copy is skipped so the column comes out as a string column. AddRowsToTablesAsync skips
        /// writing the double value under the same test.
        /// </summary>
        private static void AddCustomFieldsToTaskTable(DataTable taskTable, Plan plan) {
            foreach(PlanCustomField planCustomField in plan.PlanCustomFields) {
                if(IsDuplicationOfIdInPlanCustomFields(plan, planCustomField) && planCustomField.Type == CustomFieldType.Double && FindTypeStringInDuplicatedCustomFields(plan, planCustomField))
                    continue;

                Type colType = typeof(string);

                if(planCustomField.Type == CustomFieldType.Double)
                    colType = typeof(double);

                string guid = planCustomField.GuidId.ToString();
                // Skipping a name that already exists prevents DuplicateNameException. It also
                // means the first plan that defines a field decides that column's type for every
                // later plan.
                if(taskTable.Columns.Contains(guid))
                    continue;

                taskTable.Columns.Add(guid, colType);
                taskTable.Columns[guid].Caption = planCustomField.Name;
            }
        }

        /// <summary>
        /// Plan custom field columns come from the view model's PlanCustomFields, one list shared
        /// by all plans. Without read permission no column is added. AddRowsToTablesAsync checks
        /// the same permission before writing to these columns, since writing to a missing column
        /// throws.
        /// </summary>
        private static void AddCustomFieldsToPlanTable(DataTable taskTable, PlanListViewModel planListViewModel) {
            if(!ResourceCache.CurrentUserInfo.GetPermission<CustomFieldsPermission>().CanReadCustomFields)
                return;


            foreach(PlanCustomFieldViewModel customField in planListViewModel.PlanCustomFields) {
                Type type = typeof(string);

                if(customField.Type == CustomFieldType.Double)
                    type = typeof(double);

                string guid = customField.Guid.ToString();
                if(taskTable.Columns.Contains(guid))
                    continue;

                taskTable.Columns.Add(guid, type);
                taskTable.Columns[guid].Caption = customField.Name;
            }
        }

        #endregion

        #region add rows

        /// <summary>
        /// Writes one plan row for each visible plan in shortPlans and, depending on the options,
        /// its task, journal, payment and certificate rows. Plans whose task period lies outside
        /// the option range, and plans the current user is denied, are skipped entirely. Without
        /// finance permission money columns are written as 0, and no payments or certificates are
        /// written.
        /// </summary>
        private static async Task AddRowsToTablesAsync(DataTable planTable, DataTable taskTable, DataTable journalTable, DataTable planPaymentsTable, DataTable acceptanceCertificatesTable, ObservableCollection<ShortPlanViewModel> shortPlans, PlanListViewModel planListViewModel) {
            bool canReadFinance = ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanReadFinances;

            foreach(ShortPlanViewModel shortPlan in shortPlans) {
                // Overlap test: a plan is skipped when it ends before the range starts or starts
                // after the range ends. With a range from 1 to 31 March, a plan running from 15
                // February to 10 March is kept, and one that ends on 28 February is skipped.
                if(_options.StartDate > shortPlan.TasksEndTime || _options.EndDate < shortPlan.TasksStartTime)
                    continue;

                // The flag is cleared before GetTaskItemsAsync loads the plan's task items, which
                // the task loop below reads.
                shortPlan.IsProcessedAfterLoading = false;
                await shortPlan.GetTaskItemsAsync();

                Plan plan = shortPlan.Model;
                PlanInfo model = shortPlan.Model.PlanInfo;

                // Duplicate custom field ids are only logged. The plan is still written, and the
                // duplicates are handled by the checks further down.
                if(IsDuplicationOfIdInPlanCustomFields(plan))
                    FileLogger.Log(" Таблица: \"" + planTable.TableName + "\". Проект: \"" + plan.ProjectName + "\". Обнаружены пользовательские поля с одинаковым ID.", "Fast report log");

                // The access check comes after task loading, so a denied plan still loads its
                // tasks but adds no rows.
                if(plan.UserRights.GetCurrentUserAccessLevel() == AccessLevel.Deny)
                    continue;

                // The task table's columns grow with each plan's custom fields. Rows from plans
                // that lack a field get DBNull in that column.
                AddCustomFieldsToTaskTable(taskTable, shortPlan.Model);

                ResourceId? initiator = model.IniciatorId;
                ResourceId? responsible = model.ResponsibleId;

                DataRow planRow = planTable.NewRow();
                // The plan key comes from model.Id, while task, payment and certificate rows use
                // Model.SaveId. The relations need both to give the same Guid, and Guid.Parse
                // throws on a string that is not a Guid.
                planRow[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)] = Guid.Parse(model.Id);
                planRow[Ru.SYRELIN.Localization.Properties.Resources.NameHeader] = model.Name;
                
                // Missing dates are not assigned, so those cells keep DBNull.
                if(model.BaseStartTime != null)
                    planRow[Ru.SYRELIN.Localization.Properties.Resources.BaseStartHeader] = model.BaseStartTime;
                if(model.BaseEndTime != null)
                    planRow[Ru.SYRELIN.Localization.Properties.Resources.BaseEndHeader] = model.BaseEndTime;
                if(model.TasksStartTime != null)
                    planRow[Ru.SYRELIN.Localization.Properties.Resources.StartDateHeader] = model.TasksStartTime;
                if(model.TasksEndTime != null)
                    planRow[Ru.SYRELIN.Localization.Properties.Resources.EndDateHeader] = model.TasksEndTime;
                // Without finance permission the costs are written as 0, so the report shows zero
                // rather than an empty cell.
                planRow[Ru.SYRELIN.Localization.Properties.Resources.BaseCostHeader] = canReadFinance ? model.PlannedCost : 0;
                planRow[Ru.SYRELIN.Localization.Properties.Resources.CostHeader] = canReadFinance ? shortPlan.Model.PaidCost : 0;

                // SafetyAddResource returns null for an id that is missing from the resource
                // table. The cell then stays DBNull, which keeps the foreign key added by
                // SetRelations satisfied.
                string init = SafetyAddResource(initiator);
                if(init != null)
                    planRow[Ru.SYRELIN.Localization.Properties.Resources.InitiatorId] = init;

                string resp = SafetyAddResource(responsible);
                if(resp != null)
                    planRow[Ru.SYRELIN.Localization.Properties.Resources.ResponsibleId] = resp;

                planRow[Ru.SYRELIN.Localization.Properties.Resources.StateHeader] = PlanStateDescription(model);
                planRow[ResourceHelper.ProjectToProjectStructure(Ru.SYRELIN.Localization.Properties.Resources.ProjectHeader, Ru.SYRELIN.Localization.Properties.Resources.ProjectStructureHeader)] = shortPlan.Project.Name;

                // TimeSpan.FromHours throws OverflowException when the hours exceed the TimeSpan
                // range of about 256 million hours, and such values are clamped to
                // TimeSpan.MaxValue. For example, 8.5 hours becomes 08:30:00.
                try {
                    planRow[Ru.SYRELIN.Localization.Properties.Resources.BaseEffortHeader] = TimeSpan.FromHours(model.BaseEffort);
                }
                catch(OverflowException) {
                    planRow[Ru.SYRELIN.Localization.Properties.Resources.BaseEffortHeader] = TimeSpan.MaxValue;
                }

                planRow[Ru.SYRELIN.Localization.Properties.Resources.PriorityHeader] = model.Priority;

                // Values are taken from the plan view model's own fields, matched by Guid. A field
                // the plan lacks leaves DBNull, and only String and Double fields are written, so
                // the guard here must match the one in AddCustomFieldsToPlanTable.
                if(ResourceCache.CurrentUserInfo.GetPermission<CustomFieldsPermission>().CanReadCustomFields) {
                    foreach(PlanCustomFieldViewModel customField in planListViewModel.PlanCustomFields) {
                        CustomFieldViewModel customFieldViewModel = shortPlan.CustomFields.FirstOrDefault(x => x.GuidId.Equals(customField.Guid));
                        if(customFieldViewModel == null)
                            continue;

                        if(customFieldViewModel.FieldType == CustomFieldType.String)
                            planRow[customField.Guid.ToString()] = (customFieldViewModel as StringCustomFieldViewModel)?.StringValue;
                        else if(customFieldViewModel.FieldType == CustomFieldType.Double)
                            planRow[customField.Guid.ToString()] = (customFieldViewModel as DoubleCustomFieldViewModel)?.DoubleValue;
                    }
                }
                
                planTable.Rows.Add(planRow);

                // Tasks, and the journals attached to them, are written only when
                // IncludeActivities is set. A task the current user is denied is skipped.
                if(shortPlan.TaskItems.Count > 0 && _options.IncludeActivities) {
                    foreach(WorkViewModel taskItem in shortPlan.TaskItems) {
                        if(taskItem.UserRights.GetCurrentUserAccessLevel() == AccessLevel.Deny)
                            continue;

                        // The journal lookup uses OuterTaskId, or OuterTaskToPlanningId when that
                        // is null. When both are null no task journal is fetched.
                        var outerTask = taskItem.OuterTaskId ?? taskItem.OuterTaskToPlanningId;
                        // Every build gives each task a new Guid, which keeps PK_Task unique and
                        // gives journal rows and child tasks a value to refer to. ParentWorkId
                        // matches the parent's WorkId only when the parent comes earlier in
                        // TaskItems, because the parent's GuidId is replaced when its own turn
                        // comes.
                        taskItem.GuidId = Guid.NewGuid();

                        Guid? parentId = null;
                        if(taskItem.ParentTask != null)
                            parentId = taskItem.ParentTask.GuidId;

                        ResourceId? mainRes = null;
                        // The main resource is the first key of the usage list parsed from the
                        // task's Resources string. An empty or null string leaves it null.
                        if(!string.IsNullOrEmpty(taskItem.Model.Resources))
                            mainRes = taskItem.Model.Resources.ResourcesUsageList().Keys.First();

                        ResourceId? initiatoR = taskItem.Model.InitiatorId;

                        DataRow taskRow = taskTable.NewRow();

                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.WorkId] = taskItem.GuidId;
                        taskRow[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)] = Guid.Parse(shortPlan.Model.SaveId);
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.NameHeader] = taskItem.TaskName;
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.PriorityHeader] = taskItem.Priority;

                        try {
                            taskRow[Ru.SYRELIN.Localization.Properties.Resources.EffortHeader] = TimeSpan.FromHours(taskItem.Effort);
                        }
                        catch(OverflowException) {
                            taskRow[Ru.SYRELIN.Localization.Properties.Resources.EffortHeader] = TimeSpan.MaxValue;
                        }

                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.StartHeader] = taskItem.StartTime;
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.EndHeader] = taskItem.EndTime;
                        
                        try {
                            // GetDays converts the duration to days, using the plan schedule for
                            // parent tasks and the calendar's own schedule for other tasks. The
                            // result becomes a TimeSpan, so 2.5 days becomes 2.12:00:00, and a
                            // value out of range is clamped to TimeSpan.MaxValue.
                            taskRow[Ru.SYRELIN.Localization.Properties.Resources.DurationHeader] = TimeSpan.FromDays(taskItem.Duration.GetDays(taskItem.StartTime, taskItem.IsParent ? taskItem.Calendare.PlanShedule.Schedule : taskItem.Calendare.Schedule, taskItem.Calendare));
                        }
                        catch(OverflowException) {
                            taskRow[Ru.SYRELIN.Localization.Properties.Resources.DurationHeader] = TimeSpan.MaxValue;
                        }

                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.InitiatorId] = SafetyAddResource(initiatoR);
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.ResourceId] = SafetyAddResource(mainRes);
                        // Completion is rounded to one decimal using Math.Round's default
                        // round-half-to-even rule, for example 33.333 becomes 33.3.
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.CompleteHeader1] = Math.Round(taskItem.ComplitePercent, 1);
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.ManualCostHeader] = canReadFinance ? taskItem.ManualCost : 0;
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.CostHeader] = canReadFinance ? taskItem.Cost : 0;

                        // The nullable values are boxed to object so that a missing value is
                        // stored as DBNull.
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.ActualStartHeader] = (object)taskItem.RealStartTime ?? DBNull.Value;
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.ActualEndHeader] = (object)taskItem.RealEndTime ?? DBNull.Value;
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.ActualEffortHeader] = (object)taskItem.RealEffort ?? DBNull.Value;
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.RealCostHeader] = canReadFinance ? taskItem.RealCost : 0;
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.ManualRealCostHeader] = canReadFinance ? taskItem.RealManualCost : 0;

                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.ParentWorkId] = (object)parentId ?? DBNull.Value;
                        taskRow[Ru.SYRELIN.Localization.Properties.Resources.WorkDescription] = taskItem.Description;

                        // Task custom field values follow the plan's field list. A field missing
                        // on the task is logged and its cell stays empty. A Double value is not
                        // written when its Guid is duplicated in the plan by a String copy, which
                        // matches AddCustomFieldsToTaskTable making that column a string column.
                        foreach(PlanCustomField customField in plan.PlanCustomFields) {
                            CustomFieldViewModel customFieldViewModel = taskItem.CustomFields.FirstOrDefault(x =>x.GuidId.Equals(customField.GuidId));
                            if(customFieldViewModel == null) {
                                FileLogger.Log("Проект: \"" + plan.ProjectName + "\". Задача: \"" + taskItem.TaskName + "\". " + $"Отсутствует пользовательское поле: \"{customField.Name}\", ID = {customField.GuidId}.", "Fast report log");
                                continue;
                            }

                            if(customFieldViewModel.FieldType == CustomFieldType.String)
                                taskRow[customField.GuidId.ToString()] = (customFieldViewModel as StringCustomFieldViewModel)?.StringValue;
                            else if(customFieldViewModel.FieldType == CustomFieldType.Double) {
                                if(IsDuplicationOfIdInPlanCustomFields(plan, customField) && FindTypeStringInDuplicatedCustomFields(plan, customField))
                                    continue;

                                taskRow[customField.GuidId.ToString()] = (customFieldViewModel as DoubleCustomFieldViewModel)?.DoubleValue;
                            }
                        }

                        taskTable.Rows.Add(taskRow);

                        // Task journal records need a journal id and IncludeJournals. Each record
                        // is linked to the task through the task's new GuidId, and the fetch takes
                        // NavigationManager's close cancellation token.
                        if(outerTask != null && _options.IncludeJournals) {
                            var journal = await _taskJournalDataSource.GetTaskJournalAsync(outerTask.Value, NavigationManager.GetOnCloseCancellationToken());

                            if(journal.TaskJournalRecords.Count > 0) {
                                foreach(TaskJournalRecord record in journal.TaskJournalRecords) {
                                    journalTable.Rows.Add(record.Id.Value, record.RecordDate, record.AddingDate, record.RealEffortHours, record.ComplitePercent, record.Description, SafetyAddResource(record.RecordCreatorId), taskItem.GuidId);
                                }
                            }
                        }
                    }
                }

                // Plan-level journal records are written with no task id. This runs whenever
                // IncludeJournals is set, even with activities off, although the journal table is
                // then left out of the DataSet.
                if(_options.IncludeJournals) {
                    foreach(TaskJournalRecord record in await _taskRecordService.GetPlanJournalRecords(Id.Deserialize(shortPlan.SaveId), true)) {
                        journalTable.Rows.Add(record.Id.Value, record.RecordDate, record.AddingDate, record.RealEffortHours, record.ComplitePercent, record.Description, SafetyAddResource(record.RecordCreatorId), null);
                    }
                }

                // Payments and certificates are written only with finance permission and their own
                // option. A null payment comment is stored as an empty string, while a certificate
                // comment is copied as it is.
                if(canReadFinance) {
                    if(_options.IncludePayments) {
                        foreach(Payment payment in plan.Payments) {
                            DataRow paymnetsRow = planPaymentsTable.NewRow();
                            paymnetsRow[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)] = Guid.Parse(shortPlan.Model.SaveId);
                            paymnetsRow[Ru.SYRELIN.Localization.Properties.Resources.Date] = payment.ReceivingDate;
                            paymnetsRow[Ru.SYRELIN.Localization.Properties.Resources.Sum] = payment.Amount;
                            paymnetsRow[Ru.SYRELIN.Localization.Properties.Resources.RemarkHeader] = payment.Comment ?? string.Empty;

                            planPaymentsTable.Rows.Add(paymnetsRow);
                        }
                    }

                    if(_options.IncludeAcceptanceCertificates) {
                        foreach(AcceptanceCertificate acceptanceCertificate in plan.AcceptanceCertificates) {
                            DataRow acceptanceCertificatesRow = acceptanceCertificatesTable.NewRow();
                            acceptanceCertificatesRow[ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanId, Ru.SYRELIN.Localization.Properties.Resources.PlanIdNetwork)] = Guid.Parse(shortPlan.Model.SaveId);
                            acceptanceCertificatesRow[Ru.SYRELIN.Localization.Properties.Resources.Date] = acceptanceCertificate.Date;
                            acceptanceCertificatesRow[Ru.SYRELIN.Localization.Properties.Resources.Num] = acceptanceCertificate.Number;
                            acceptanceCertificatesRow[Ru.SYRELIN.Localization.Properties.Resources.Sum] = acceptanceCertificate.Amount;
                            acceptanceCertificatesRow[Ru.SYRELIN.Localization.Properties.Resources.RemarkHeader] = acceptanceCertificate.Comment;

                            acceptanceCertificatesTable.Rows.Add(acceptanceCertificatesRow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resource schema keyed by the serialized ResourceId string. This key column is the parent
        /// side of every resource relation in SetRelations.
        /// </summary>
        private static DataTable CreateResourceTable(string tableName) {
            DataTable resourceTable = new DataTable(tableName);
            resourceTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.ResourceId, typeof(string));
            resourceTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.NameHeader, typeof(string));
            resourceTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.LoginHeader, typeof(string));
            resourceTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.Chief1, typeof(string));
            resourceTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.Department1, typeof(string));
            resourceTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.DescriptionHeader, typeof(string));
            resourceTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.RateHeader, typeof(double));
            resourceTable.Columns.Add(Ru.SYRELIN.Localization.Properties.Resources.DeletedHeader, typeof(bool));

            resourceTable.Constraints.Add("PK_Resources", resourceTable.Columns[Ru.SYRELIN.Localization.Properties.Resources.ResourceId], true);

            return resourceTable;
        }

        /// <summary>
        /// Writes every resource in ResourceCache.AllResourcesList, including removed ones flagged
        /// in the last column, so references from older plans still find a parent row. Chief status
        /// becomes the localized Yes or No text. The wage rate is rounded to one decimal, for
        /// example 12.34 becomes 12.3, or written as 0 without finance permission. A serialized id
        /// that appears twice would break the primary key and make Rows.Add throw.
        /// </summary>
        private static void AddResourceTable(string tableName, DataSet dataSet) {
            bool canReadFinance = ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanReadFinances;

            DataTable resourceTable = CreateResourceTable(tableName);

            foreach(Resource res in ResourceCache.AllResourcesList) {
                resourceTable.Rows.Add(res.ResourceId.Serialize(), res.Name, res.Login, res.IsChief ? Ru.SYRELIN.Localization.Properties.Resources.Yes
                    : Ru.SYRELIN.Localization.Properties.Resources.No, res.Department, res.Description, canReadFinance ? Math.Round(res.WageRate, 1) : 0, res.IsRemoved);
            }

            dataSet.Tables.Add(resourceTable);
        }

        #endregion

        #region Получение информации о проекте в строковом варианте

        /// <summary>
        /// Returns the serialized id only when it names a resource in
        /// ResourceCache.AllResourcesList, the same list that fills the resource table. Null, a
        /// zero inner value and unknown ids all give null. Every resource reference in the other
        /// tables is therefore either null or present in the resource table, as the foreign keys
        /// require. Each call scans the whole list.
        /// </summary>
        private static string SafetyAddResource(ResourceId? id) {
            if(id == null || id.Value.Value == 0)
                return null;
            if(ResourceCache.AllResourcesList.Any(res => res.ResourceId.Serialize() == id.Serialize()))
                return id.Serialize();

            return null;
        }
        /// <summary>
        /// Deletion takes precedence over approval, and approval over State, so a plan that is both
        /// deleted and approved reads as deleted. Booked gives the same text as an approved plan,
        /// and any state not listed gives an empty string.
        /// </summary>
        private static string PlanStateDescription(PlanInfo model) {
            if(model.IsDeleted)
                return Ru.SYRELIN.Localization.Properties.Resources.DeletedHeader;

            if(model.IsApproved)
                return ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.ApprovedPlan, Ru.SYRELIN.Localization.Properties.Resources.ApprovedPlanNetwork);

            switch(model.State) {
                case PlanState.Planned: return Ru.SYRELIN.Localization.Properties.Resources.InDeveloping;
                case PlanState.Booked:
                    return ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.ApprovedPlan, Ru.SYRELIN.Localization.Properties.Resources.ApprovedPlanNetwork);
                case PlanState.Started: return Ru.SYRELIN.Localization.Properties.Resources.InWork;
                case PlanState.Finished: return Ru.SYRELIN.Localization.Properties.Resources.FinishHeader;
                case PlanState.Archived: return Ru.SYRELIN.Localization.Properties.Resources.InArchive;
            }
            return string.Empty;
        }

        #endregion

        #region Вспомогательные методы для CustomFields

        /// <summary>
        /// True when any Guid occurs more than once among the plan's custom fields. For ids A, B, A
        /// the count is 3 against 2 distinct, so the result is true.
        /// </summary>
        private static bool IsDuplicationOfIdInPlanCustomFields(Plan plan) {
            var guids = plan.PlanCustomFields.Select(customField => customField.GuidId).ToList();
            var d = guids.Distinct();
            return guids.Count > d.Count();
        }

        /// <summary>
        /// True when the given field's Guid occurs more than once among the plan's custom fields.
        /// </summary>
        private static bool IsDuplicationOfIdInPlanCustomFields(Plan plan, PlanCustomField planCustomField) {
            return plan.PlanCustomFields.Where(x => x.GuidId == planCustomField.GuidId).ToList().Count > 1;
        }

        /// <summary>
        /// True when any field sharing the given field's Guid, the field itself included, is a
        /// String field. Together with the check above, it decides whether a Double copy is
        /// skipped.
        /// </summary>
        private static bool FindTypeStringInDuplicatedCustomFields(Plan plan, PlanCustomField planCustomField) {
            return plan.PlanCustomFields.Where(x => x.GuidId == planCustomField.GuidId).ToList().Any(x => x.Type == CustomFieldType.String);
        }

        #endregion

        #endregion

        #endregion

        #endregion
    }
}

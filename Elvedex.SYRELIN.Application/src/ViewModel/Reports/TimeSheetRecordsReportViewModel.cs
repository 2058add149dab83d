/*
 * Loads report builders through MEF when constructed and makes the employee time sheet report
 * active. Report DLLs named Elvedex.SYRELIN.Reports.*.dll in this assembly's folder are scanned,
 * and the plan and project lists are exported for them to import. Construction throws if loading
 * fails or if no report is found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Reports.BaseReport;
using System.IO;

namespace Elvedex.SYRELIN.Application.ViewModel.Reports
{
    public class TimeSheetRecordsReportViewModel : BaseViewModel
    {
        private readonly List<PlanInfo> _plans;
        private readonly List<ProjectViewModel> _projects;

        public TimeSheetRecordsReportViewModel(List<PlanInfo> plans, List<ProjectViewModel> projects)
        {
            _plans = plans;
            _projects = projects;
            LoadReports();
            // Matches on the localized Description. If nothing matches, ActiveReport is null.
            ActiveReport = Reports.FirstOrDefault(rep => rep.Description == Resources.EmployeesTimeSheets);
            ShowWhenDone = true;
        }

        public bool ShowWhenDone { get; set; }

        [ImportMany(typeof(IReport))]
        public IEnumerable<IReport> Reports { get; set; }
        public IReport ActiveReport { get; set; }

        private void LoadReports()
        {
            string path = Path.GetDirectoryName(GetType().Assembly.Location);
            if (string.IsNullOrEmpty(path))
            {
                throw new DirectoryNotFoundException(Resources.DirectoryNotFoundExceptionReportBuilder);
            }
            CompositionContainer container =
                new CompositionContainer(new AggregateCatalog { Catalogs = { new DirectoryCatalog(path, @"Elvedex.SYRELIN.Reports.*.dll") } });

            // Each list is exported under the contract of its own type, so a report importing
            // List<PlanInfo> or List<ProjectViewModel> receives these same instances.
            container.ComposeExportedValue(_plans);
            container.ComposeExportedValue(_projects);

            try
            {
                container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Flattens type-load failures into one message, one loader exception per line,
                // keeping the original as the inner exception.
                throw new Exception(ex.LoaderExceptions.Aggregate(string.Empty, (s, exception) => s + exception.Message + Environment.NewLine), ex);
            }

            // Composition succeeds even when no report DLL exports IReport, so an empty Reports
            // collection is checked explicitly.
            if (!Reports.Any())
            {
                throw new Exception(Resources.ReportBuilderNotFoundException);
            }
        }
    }
}

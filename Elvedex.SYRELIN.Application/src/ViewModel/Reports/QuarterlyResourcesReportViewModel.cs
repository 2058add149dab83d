/*
 * Discovers report builders with MEF at construction and selects the quarterly report as active.
 * Report assemblies are loaded from the application's own folder, and the plan list view model is
 * offered to them as an export. Construction fails if a report assembly cannot be loaded or if no
 * report is found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Reports.BaseReport;
using System.IO;

namespace Elvedex.SYRELIN.Application.ViewModel.Reports
{
    public class QuarterlyResourcesReportViewModel : BaseViewModel
    {
        private readonly PlanListViewModel _planListViewModel;

        public QuarterlyResourcesReportViewModel(PlanListViewModel planListViewModel)
        {
            _planListViewModel = planListViewModel;
            LoadReports();
            // ActiveReport stays null if no loaded report's Description equals the quarterly
            // report resource string.
            ActiveReport = Reports.FirstOrDefault(rep => rep.Description == Resources.QuarterlyReport);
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

            // Only DLLs in this folder whose names match Elvedex.SYRELIN.Reports.*.dll are scanned.
            CompositionContainer container =
                new CompositionContainer(new AggregateCatalog {Catalogs = {new DirectoryCatalog(path, @"Elvedex.SYRELIN.Reports.*.dll")}});

            // Registers the plan list view model as an exported value, so reports that import it
            // receive this same instance.
            container.ComposeExportedValue(_planListViewModel);

            try
            {
                container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Joins the messages of every type that failed to load, one per line, into a
                // single exception that keeps the original as its inner exception.
                throw new Exception(ex.LoaderExceptions.Aggregate(string.Empty, (s, exception) => s + exception.Message + Environment.NewLine), ex);
            }

            if (!Reports.Any())
            {
                throw new Exception(Resources.ReportBuilderNotFoundException);
            }
        }
    }
}

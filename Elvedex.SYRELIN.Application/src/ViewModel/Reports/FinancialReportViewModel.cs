/*
 * Loads IReport plug-ins through MEF from this assembly's folder and selects the financial report.
 * Before composing, it exports the plans' models and the report's start and finish dates into the
 * container. The constructor then chooses as ActiveReport the plug-in whose Description equals the
 * localized financial report text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Reports.BaseReport;
using Environment = System.Environment;

namespace Elvedex.SYRELIN.Application.ViewModel.Reports
{
    public class FinancialReportViewModel : BaseViewModel
    {
        private readonly DateTime _startDate;
        private DateTime _finishDate;
        public FinancialReportViewModel(IEnumerable<ShortPlanViewModel> plans, DateTime startDate, DateTime finishDate)
        {
            _startDate = startDate;
            _finishDate = finishDate;
            LoadReports(plans);
            // FirstOrDefault gives null when no plug-in has a matching description, even though
            // LoadReports has guaranteed at least one report.
            ActiveReport = Reports.FirstOrDefault(rep => rep.Description == ReportDescription);
            ShowWhenDone = true;
        }

        public DateTime StartDate => _startDate;
        public DateTime FinishtDate => _finishDate;
        public string ReportDescription => Resources.FinancialReport;
        public bool ShowWhenDone { get; set; }

        [ImportMany(typeof(IReport))]
        public IEnumerable<IReport> Reports { get; set; }
        public IReport ActiveReport { get; set; }

        private void LoadReports(IEnumerable<ShortPlanViewModel> plans)
        {
            var appareatPath = Path.GetDirectoryName(GetType().Assembly.Location);

            // A null or empty folder stops loading before any catalog is built.
            if (String.IsNullOrEmpty(appareatPath))
            {
                throw new DirectoryNotFoundException(Ru.SYRELIN.Localization.Properties.Resources.DirectoryNotFoundExceptionReportBuilder);
            }
            var catalog = new AggregateCatalog();

            catalog.Catalogs.Add(new DirectoryCatalog(appareatPath,
                                                      "Elvedex.SYRELIN.Reports.*.dll"));

            var container = new CompositionContainer(catalog);
            // MEF keys this export by the projected sequence type, so an importer must ask for
            // exactly that IEnumerable type.
            container.ComposeExportedValue(plans.Select(p => p.Model));
            // Typed as IEnumerable<DateTime> rather than List so the contract matches importers of
            // that interface; the start date comes first, then the finish date.
            IEnumerable<DateTime>  datesForReport = new List<DateTime>(){StartDate, FinishtDate };
            container.ComposeExportedValue(datesForReport);
            try
            {
                // Fills the ImportMany Reports property, so it has to run after both exports are
                // registered.
                container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException rle)
            {
                // Joins every loader message, one per line, into a single exception and keeps the
                // original as the inner exception.
                throw new Exception(rle.LoaderExceptions.Aggregate(String.Empty,
                                                               (s, exception) =>
                                                               s + exception.Message +
                                                               Environment.NewLine), rle);
            }

            // An empty plug-in set throws, so a constructed instance always has at least one
            // report.
            if (!Reports.Any())
            {
                throw new Exception(Ru.SYRELIN.Localization.Properties.Resources.ReportBuilderNotFoundException);
            }
        }
    }
}

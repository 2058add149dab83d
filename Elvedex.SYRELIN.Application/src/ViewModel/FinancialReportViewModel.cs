/*
 * Gathers the report generators for a financial report over a date range. The constructor stores
 * the range. LoadReports then uses MEF to find IReport exports in report assemblies next to this
 * assembly, and gives those reports the plans' models and the two dates. The dates must be set
 * before LoadReports runs, because it reads them through the properties. ActiveReport becomes the
 * first report whose Description matches the localized financial report text, or null if none
 * matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.IO;
using System.Linq;
using System.Reflection;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Reports.BaseReport;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class FinancialReportViewModel : BaseViewModel
    {
        #region Fields
        private readonly DateTime _startDate;
        private DateTime _finishDate;
        #endregion

        #region Ctor
        public FinancialReportViewModel(IEnumerable<ShortPlanViewModel> plans, DateTime startDate, DateTime finishDate)
        {
            _startDate = startDate;
            _finishDate = finishDate;

            // Must run before ActiveReport is chosen, because Reports stays null until composition
            // fills it.
            LoadReports(plans);
            ActiveReport = Reports.FirstOrDefault(rep => rep.Description == ReportDescription);
            ShowWhenDone = true;
        }
        #endregion

        #region Properties
        public DateTime StartDate
        {
            get { return _startDate; }
        }

        public DateTime FinishtDate
        {
            get { return _finishDate; }
        }

        public string ReportDescription
        {
            get { return Resources.FinancialReport; }
        }

        public bool ShowWhenDone { get; set; }

        [ImportMany(typeof(IReport))]
        public IEnumerable<IReport> Reports { get; set; }

        public IReport ActiveReport { get; set; }
        #endregion

        #region Methods
        private void LoadReports(IEnumerable<ShortPlanViewModel> plans)
        {
            string path = Path.GetDirectoryName(GetType().Assembly.Location);
            if (string.IsNullOrEmpty(path))
            {
                throw new DirectoryNotFoundException(Resources.DirectoryNotFoundExceptionReportBuilder);
            }

            var directoryCatalog = new DirectoryCatalog(path, "Elvedex.SYRELIN.Reports.*.dll");

            var catalog = new AggregateCatalog();
            catalog.Catalogs.Add(directoryCatalog);
            var container = new CompositionContainer(catalog);
            // Select is deferred, so each plan's Model is read only when an importing report
            // enumerates the sequence.
            container.ComposeExportedValue(plans.Select(p => p.Model));
            // Holds exactly two values, start then finish, so importers have to read the range by
            // position.
            IEnumerable<DateTime> dates = new List<DateTime> {StartDate, FinishtDate};
            container.ComposeExportedValue(dates);

            try
            {
                container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Builds one message from every loader error, each followed by a newline, and
                // keeps the original as the inner exception.
                throw new Exception(ex.LoaderExceptions.Aggregate(string.Empty, (s, exception) => s + exception.Message + Environment.NewLine), ex);
            }

            // Fails when composition succeeded but found no IReport, so callers never get an empty
            // Reports.
            if (!Reports.Any())
            {
                throw new Exception(Resources.ReportBuilderNotFoundException);
            }
        }
        #endregion
    }
}

/*
 * Finds IReport plug-ins through MEF and makes the plan-list report active. Before composing, it
 * exports the grid control and the plans as IEnumerable<ShortPlanViewModel>. Unlike the other
 * report view models, it does not derive from BaseViewModel.
 */
using MelleRa.Windows.Controls.FlexyGantt;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Reports.BaseReport;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Elvedex.SYRELIN.Application.ViewModel.Reports
{
    public class PlanListPlansReportViewModel

    {
        public PlanListPlansReportViewModel(FlexyTable flexyTable, IEnumerable<ShortPlanViewModel> plans)
        {
            LoadReports(flexyTable, plans);
            // ReportDescription is computed from localized text on every read, and a null
            // ActiveReport results when no plug-in description equals it.
            ActiveReport = Reports.FirstOrDefault(rep => rep.Description == ReportDescription);
            ShowWhenDone = true;
        }

        public bool ShowWhenDone { get; set; }

        [ImportMany(typeof(IReport))]
        public IEnumerable<IReport> Reports { get; set; }
        public IReport ActiveReport { get; set; }

        /// <summary>
        /// ResourceHelper.PlanToProject chooses between the plain and network plan-report texts.
        /// </summary>
        public string ReportDescription => ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlansReport, Ru.SYRELIN.Localization.Properties.Resources.PlansReportNetwork);

        /// <summary>
        /// Has to be called before ComposeParts, because exports registered later would not be
        /// available to the imports being satisfied.
        /// </summary>
        private void InitializeReport(CompositionContainer container, FlexyTable flexyTable,IEnumerable<ShortPlanViewModel> plans)
        {
            container.ComposeExportedValue(flexyTable);
            // Registered under the IEnumerable<ShortPlanViewModel> contract, which is the
            // parameter's declared type.
            container.ComposeExportedValue(plans);
        }

        private void LoadReports(FlexyTable flexyTable, IEnumerable<ShortPlanViewModel> plans)
        {
            var appareatPath = Path.GetDirectoryName(GetType().Assembly.Location);

            if (String.IsNullOrEmpty(appareatPath))
            {
                throw new DirectoryNotFoundException(Ru.SYRELIN.Localization.Properties.Resources.DirectoryNotFoundExceptionReportBuilder);
            }
            var catalog = new AggregateCatalog();

            // Only assemblies beside this one that match Elvedex.SYRELIN.Reports.*.dll are scanned.
            catalog.Catalogs.Add(new DirectoryCatalog(appareatPath,
                                                      "Elvedex.SYRELIN.Reports.*.dll"));

            var container = new CompositionContainer(catalog);
            InitializeReport(container, flexyTable, plans);

            try
            {
                // Fills the ImportMany Reports property from the scanned assemblies.
                container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException rle)
            {
                // Each loader exception message goes on its own line in the new exception, with
                // the original kept as the inner exception.
                throw new Exception(rle.LoaderExceptions.Aggregate(String.Empty,
                                                               (s, exception) =>
                                                               s + exception.Message +
                                                               Environment.NewLine), rle);
            }

            // An empty plug-in set throws, so the FirstOrDefault in the constructor always runs
            // over a non-empty list.
            if (!Reports.Any())
            {
                throw new Exception(Ru.SYRELIN.Localization.Properties.Resources.ReportBuilderNotFoundException);
            }
        }
    }
}

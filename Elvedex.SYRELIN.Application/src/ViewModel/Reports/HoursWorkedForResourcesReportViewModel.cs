/*
 * Finds IReport plug-ins through MEF, exports the list of actual plans to them, and makes the
 * employees-load report active. If the folder is missing, type loading fails or no report is
 * found, the constructor throws.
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
using Ru.SYRELIN.Localization.Properties;
using Environment = System.Environment;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;

namespace Elvedex.SYRELIN.Application.ViewModel.Reports
{
    public class HoursWorkedForResourcesReportViewModel:BaseViewModel
    {
        private readonly List<ShortPlanViewModel> _allPlans;
        public HoursWorkedForResourcesReportViewModel(List<ShortPlanViewModel> actualPlans)
        {           
            _allPlans = actualPlans;
            LoadReports();
            // Gives null when no plug-in description equals the localized employees-load text.
            ActiveReport = Reports.FirstOrDefault(rep => rep.Description == Resources.EmployeesLoad);
            ShowWhenDone = true;
        }

        public bool ShowWhenDone { get; set; }

        [ImportMany(typeof(IReport))]
        public IEnumerable<IReport> Reports { get; set; }
        public IReport ActiveReport { get; set; }
        private void LoadReports()
        {
            // Plug-ins are looked for in the folder of this assembly, matching
            // Elvedex.SYRELIN.Reports.*.dll.
            var appareatPath = Path.GetDirectoryName(GetType().Assembly.Location);
            if (String.IsNullOrEmpty(appareatPath))
            {
                throw new DirectoryNotFoundException(Resources.DirectoryNotFoundExceptionReportBuilder);
            }
            var catalog = new AggregateCatalog();

            catalog.Catalogs.Add(new DirectoryCatalog(appareatPath,
                                                      "Elvedex.SYRELIN.Reports.*.dll"));

            var container = new CompositionContainer(catalog);

            // Exported under the List<ShortPlanViewModel> contract, so a plug-in importing
            // IEnumerable<ShortPlanViewModel> would not receive it.
            container.ComposeExportedValue(_allPlans);
            try
            {
                // Must run after the export so the plug-ins can have their plan import satisfied
                // while Reports is being filled.
                container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException rle)
            {
                // Loader errors are combined into one message, one per line, and the original
                // exception is kept as the inner exception.
                throw new Exception(rle.LoaderExceptions.Aggregate(String.Empty,
                                                               (s, exception) =>
                                                               s + exception.Message +
                                                               Environment.NewLine), rle);
            }

            // Throws instead of leaving the view model with no reports.
            if (!Reports.Any())
            {
                throw new Exception(Resources.ReportBuilderNotFoundException);
            }
        }
    }
}

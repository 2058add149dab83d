/*
 * Gathers IReport implementations for an employee-load report. The constructor stores the task and
 * plan lists. LoadReports builds a MEF container over the report DLLs in this assembly's folder,
 * exports both lists into it and composes this object so that Reports is filled. ActiveReport is
 * then the first report whose Description equals the localized employees-load text, or null when
 * none matches.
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
    public class HoursWorkedForResourcesReportViewModel : BaseViewModel
    {
        #region Fields
        private readonly List<Work> _allTasks;
        private readonly List<ShortPlanViewModel> _allPlans;
        #endregion

        #region Ctor
        public HoursWorkedForResourcesReportViewModel(List<Work> allTasks, List<ShortPlanViewModel> actualPlans)
        {
            // Both fields must be set before LoadReports, which exports them into the container.
            _allTasks = allTasks;
            _allPlans = actualPlans;

            LoadReports();
            ActiveReport = Reports.FirstOrDefault(rep => rep.Description == Resources.EmployeesLoad);
            ShowWhenDone = true;
        }
        #endregion

        #region Properties
        public bool ShowWhenDone { get; set; }

        [ImportMany(typeof (IReport))]
        public IEnumerable<IReport> Reports { get; set; }

        public IReport ActiveReport { get; set; }
        #endregion

        #region Methods
        private void LoadReports()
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
            // Exported under the exact types List<Work> and List<ShortPlanViewModel>, so only
            // imports that ask for those list types receive them.
            container.ComposeExportedValue(_allTasks);
            container.ComposeExportedValue(_allPlans);

            try
            {
                container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Joins each loader error message and a newline into one message, and wraps the
                // original exception.
                throw new Exception(ex.LoaderExceptions.Aggregate(string.Empty, (s, exception) => s + exception.Message + Environment.NewLine), ex);
            }

            // Throws when no report assembly exported an IReport, rather than leaving Reports
            // empty.
            if (!Reports.Any())
            {
                throw new Exception(Resources.ReportBuilderNotFoundException);
            }
        }
        #endregion
    }
}

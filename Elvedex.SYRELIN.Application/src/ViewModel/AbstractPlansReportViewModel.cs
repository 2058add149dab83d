/*
 * Base class for plan report view models. On construction it finds IReport implementations through
 * MEF in report assemblies next to the concrete type's assembly. It then lets the derived class
 * register plan data in the container, composes the imports, and selects the report whose
 * description matches ReportDescription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Elvedex.SYRELIN.Reports.BaseReport;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public abstract class AbstractPlansReportViewModel
    {
        protected AbstractPlansReportViewModel(IEnumerable<ShortPlanViewModel> plans)
        {
            LoadReports(plans);
            // The abstract ReportDescription is read inside the base constructor, so an override
            // must not depend on state the derived constructor sets. When no report matches,
            // ActiveReport is null.
            ActiveReport = Reports.FirstOrDefault(rep => rep.Description == ReportDescription);
            ShowWhenDone = true;
        }

        public bool ShowWhenDone { get; set; }

        public abstract string ReportDescription { get; }

        [ImportMany(typeof(IReport))]
        public IEnumerable<IReport> Reports { get; set; }

        public IReport ActiveReport { get; set; }

        private void LoadReports(IEnumerable<ShortPlanViewModel> plans)
        {
            // GetType() resolves to the concrete derived type, so the directory is the one holding
            // that type's assembly.
            var assemblyPath = Path.GetDirectoryName(GetType().Assembly.Location);
            if (string.IsNullOrEmpty(assemblyPath))
                throw new DirectoryNotFoundException(Resources.DirectoryNotFoundExceptionReportBuilder);

            var catalog = new AggregateCatalog();
            // Only DLLs in that directory whose names match the Elvedex.SYRELIN.Reports.*.dll
            // pattern are scanned.
            catalog.Catalogs.Add(new DirectoryCatalog(assemblyPath, @"Elvedex.SYRELIN.Reports.*.dll"));
            var container = new CompositionContainer(catalog);

            // Runs before ComposeParts, so whatever the derived class adds to the container is in
            // place when the imports are satisfied.
            InitializeReport(container, plans);

            try
            {
                container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException ex)
            {
                // The loader exceptions' messages are joined one per line, and the original
                // exception is kept as the inner exception.
                throw new Exception(ex.LoaderExceptions.Aggregate(string.Empty, (s, exception) => s + exception.Message + Environment.NewLine), ex);
            }

            // Finding no report at all is treated as an error.
            if (!Reports.Any())
                throw new Exception(Resources.ReportBuilderNotFoundException);
        }
        protected abstract void InitializeReport(CompositionContainer container, IEnumerable<ShortPlanViewModel> plans);
    }
}

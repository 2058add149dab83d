/*
 * MEF looks for IReport exports in assemblies matching Elvedex.SYRELIN.Reports.*.dll in the folder
 * of this assembly. The plan, its model and the resource list are registered as exported values,
 * so reports can import them. The first report found becomes ActiveReport. Construction throws if
 * the folder cannot be found, if a report assembly fails to load, or if no report is found at all.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Reports.BaseReport;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Модель выбора отчёта по открытому плану: отчёты берутся из библиотек отчётов рядом со
    /// сборкой, им передаются план, его модель и отобранные ресурсы.
    /// </summary>
    public class PlanReportViewModel : BaseViewModel
    {
        private readonly IEnumerable<Resource> _resources;
        private readonly PlanViewModel _plan;
        private IReport _activeReport;

        /// <summary>
        /// The fields must be assigned before LoadReports, because composition exports them to the
        /// reports. ActiveReport can only be chosen after Reports has been filled.
        /// </summary>
        public PlanReportViewModel(IEnumerable<Resource> resources, PlanViewModel plan, OutputPluginType outputType)
        {
            _resources = resources;
            _plan = plan;
            OutputType = outputType;
            LoadReports();
            ActiveReport = Reports.FirstOrDefault();
            ShowWhenDone = true;
        }

        /// <summary>
        /// Формат, в который будет выгружен отчёт.
        /// </summary>
        public OutputPluginType OutputType { get; }

        /// <summary>
        /// Открыть отчёт после формирования.
        /// </summary>
        public bool ShowWhenDone { get; set; }

        /// <summary>
        /// Filled by container.ComposeParts(this) in LoadReports, which satisfies this import.
        /// </summary>
        [ImportMany(typeof(IReport))]
        public IEnumerable<IReport> Reports { get; set; }

        public IReport ActiveReport
        {
            get { return _activeReport; }
            set
            {
                // Change notification is raised on every assignment, including when the same
                // report is set again.
                _activeReport = value;
                OnPropertyChanged(nameof(ActiveReport));
            }
        }

        private void LoadReports()
        {
            var folderName = Path.GetDirectoryName(GetType().Assembly.Location);
            if (string.IsNullOrEmpty(folderName))
            {
                throw new DirectoryNotFoundException(Resources.DirectoryNotFoundExceptionReportBuilder);
            }

            var aggregateCatalog = new AggregateCatalog();
            aggregateCatalog.Catalogs.Add(new DirectoryCatalog(folderName, "Elvedex.SYRELIN.Reports.*.dll"));
            var container = new CompositionContainer(aggregateCatalog);
            // Each value is registered under its own type as the contract, so a report importing
            // PlanViewModel, the plan model type or IEnumerable<Resource> receives exactly these
            // instances. _plan.PlanInfo.Model is read here, so a plan without PlanInfo fails at
            // this point.
            container.ComposeExportedValue(_plan);
            container.ComposeExportedValue(_plan.PlanInfo.Model);
            container.ComposeExportedValue(_resources);
            try
            {
                container.ComposeParts(this);
            }
            catch (ReflectionTypeLoadException ex)
            {
                // All loader messages are joined, one per line, into a single exception; the
                // original exception is kept as the inner one.
                var message = ex.LoaderExceptions.Aggregate(string.Empty, (s, exception) => s + exception.Message + Environment.NewLine);
                throw new Exception(message, ex);
            }

            // An empty import after a successful composition is also treated as an error.
            if (!Reports.Any())
            {
                throw new Exception(Resources.ReportBuilderNotFoundException);
            }
        }
    }
}

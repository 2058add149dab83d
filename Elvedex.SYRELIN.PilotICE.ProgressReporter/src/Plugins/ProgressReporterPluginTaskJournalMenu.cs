/*
 * Exposes the shared task-journal menu to the host in both the task view context and the
 * linked-task context. The imported host services are passed unchanged to the
 * PluginTaskJournalMenu base.
 */
using System.ComponentModel.Composition;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Elvedex.SYRELIN.PilotICE.Common.Plugins;

namespace Elvedex.SYRELIN.PilotIce.ProgressReporter.Plugins
{
    [Export(typeof(IMenu<TasksViewContext2>))]
    [Export(typeof(IMenu<LinkedTasksContext2>))]
    public class ProgressReporterPluginTaskJournalMenu : PluginTaskJournalMenu
    {
        /// <summary>
        /// Takes the same nine services, in the same order, as ConfiguratorPlugin's constructor,
        /// and hands them to the base as given.
        /// </summary>
        [ImportingConstructor]
        public ProgressReporterPluginTaskJournalMenu(
            IObjectsRepository repository,
            IObjectModifier modifier,
            ITabServiceProvider tabServiceProvider,
            IEventAggregator eventAggregator,
            IPilotDialogService dialogService,
            ITaskModifier taskModifier,
            ILicenseManager licenseManager,
            ISearchService searchService,
            IFileProvider fileProvider) : base(repository, modifier, tabServiceProvider, eventAggregator, dialogService, taskModifier, licenseManager, searchService, fileProvider)
        {
        }
    }
}

/*
 * Adds an item to the task journal menus for task lists and linked tasks that opens a view of the
 * plan and work linked to a selected task. Build appends the item after the base items. The click
 * handler accepts only two item names and passes both to the base handler. For the open-plan item
 * it then initializes the plugin and loads the task's info. It checks in turn that a plan is set,
 * a work is set and the plan exists, and shows a warning and stops at the first failure. Finally
 * it asks the shared plugin instance to create the view.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotICE.Common.Plugins;
using Elvedex.SYRELIN.PilotIce.Services;
using IDataObject = Ascon.Pilot.SDK.IDataObject;

namespace Elvedex.SYRELIN.PilotICE.Integrator.Plugins
{
    /// <summary>
    /// Местное меню журнала заданий для открытия связанного плана РПМ.
    /// </summary>
    [Export(typeof(IMenu<TasksViewContext2>))]
    [Export(typeof(IMenu<LinkedTasksContext2>))]
    public class SyrelinPluginTaskJournalMenu : PluginTaskJournalMenu
    {
        [ImportingConstructor]
        public SyrelinPluginTaskJournalMenu(IObjectsRepository repository, IObjectModifier modifier, 
            ITabServiceProvider tabServiceProvider, IEventAggregator eventAggregator,
            IPilotDialogService dialogService, ITaskModifier taskModifier, ILicenseManager licenseManager,
            ISearchService searchService, IFileProvider fileProvider)
            : base(repository, modifier, tabServiceProvider, eventAggregator, dialogService,
                taskModifier, licenseManager, searchService, fileProvider)
        {
        }

        protected override void Build(IMenuBuilder builder)
        {
            // Base items are added first, so the check below can see whether the base already
            // supplied the open-plan item.
            base.Build(builder);

            // This guard keeps the item from appearing twice; otherwise it is inserted at position
            // 1 of the builder.
            if (!builder.ItemNames.Any(menuItemName => menuItemName.Equals(Constants.OpenLinkedPlan)))
            {
                builder.AddItem(Constants.OpenLinkedPlan, 1).WithHeader(Resources.SelectWork);
            }
        }

        /// <inheritdoc />
        protected override async Task OnMenuItemClickAsync(string itemName, IDataObject task)
        {
            // Any other item name returns here, before the base handler runs.
            if ((itemName != "SYRELINTaslJournal") && (itemName != Constants.OpenLinkedPlan))
            {
                return;
            }

            if (task == null)
            {
                return;
            }

            await base.OnMenuItemClickAsync(itemName, task);

            if (itemName != Constants.OpenLinkedPlan)
            {
                return;
            }

            // If plugin initialization reports failure, the handler stops without showing a
            // message.
            if (!await InitPluginAsync())
            {
                return;
            }

            // A dispatcher context for the current thread is installed only when none exists, so
            // the awaits below resume through that dispatcher.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }

            var taskInfo = await PilotIceServiceInitializer.GetTaskService(Services).GetTaskInfoAsync(new Id(task.Id));

            // Missing task info ends the handler silently; only the checks below show warnings.
            if (taskInfo == null)
            {
                return;
            }

            if (taskInfo.PlanId == Id.Empty)
            {
                MessageBox.Show(Resources.PlanIsNotSet, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (taskInfo.WorkId == Guid.Empty)
            {
                MessageBox.Show(Resources.WorkIsNotSet, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The plan is looked up by the serialized form of the task's plan id.
            if (await PilotIceServiceInitializer.GetPlanService(Services).GetPlanAsync(taskInfo.PlanId.Serialize()) == null)
            {
                MessageBox.Show(Resources.PlanIsNotExists, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (SyrelinPlugin.Instance == null)
            {
                return;
            }

            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
            }

            // The task info is handed on together with a null third argument.
            await SyrelinPlugin.Instance.CreateSyrelinView("SYRELIN", taskInfo, null);
        }
    }
}

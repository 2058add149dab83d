/*
 * Extends the shared task-journal menu with an item that opens the plan linked to a task. Build
 * adds that item only if the base menu has not already added it. On a click, the base handler runs
 * first for the journal and linked-plan items. For the linked-plan item the code then initializes
 * the plugin and fetches the task's info. If the plan or work is missing it shows a warning;
 * otherwise it passes the info to SyrelinPlugin.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Ascon.Pilot.SDK.MetadataExtension;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.CommonInterfaces.Interfaces;
using Elvedex.SYRELIN.PilotIce.Services;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Common.GlobalSettings;
using System.ComponentModel.Composition;
using Elvedex.SYRELIN.PilotICE.Common.Plugins;
using Elvedex.SYRELIN.CommonInterfaces.Managers;
using Elvedex.SYRELIN.Data.Models;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.PilotICE.Integrator.Plugins
{
    /// <summary>
    /// Exported under two menu contexts so the same menu serves the tasks view and the linked-tasks
    /// panel.
    /// </summary>
    [Export(typeof(IMenu<TasksViewContext>))]
    [Export(typeof(IMenu<LinkedTasksContext>))]
    public class SyrelinPluginTaskJournalMenu : PluginTaskJournalMenu
    {
        [ImportingConstructor]
        public SyrelinPluginTaskJournalMenu(ITabServiceProvider tabServiceProvider) : base(tabServiceProvider)
        {
        }
        
        protected override void Build(IMenuBuilder builder)
        {
            base.Build(builder);
            // Matching by name prevents a duplicate item if base.Build already registered
            // Constants.OpenLinkedPlan.
            if (!builder.ItemNames.Any(menuItemName => menuItemName.Equals(Constants.OpenLinkedPlan)))
            {
                builder.AddItem(Constants.OpenLinkedPlan, 1).WithHeader(Resources.SelectWork);
            }
        }

        protected override async Task OnMenuItemClickAsync(string itemName, ITaskObject task)
        {
            // "SYRELINTaslJournal" is matched exactly as spelled; the base handler runs only for these
            // two names and a non-null task.
            if ((itemName == "SYRELINTaslJournal" || itemName == Constants.OpenLinkedPlan) && task != null)
            {
                await base.OnMenuItemClickAsync(itemName, task);
            }
            // The journal item and a null task end the method here.
            if (itemName == Constants.OpenLinkedPlan && task != null)
            {
                var isPluginInited = await InitPluginAsync();

                // A failed initialization drops the click without any message.
                if (!isPluginInited)
                {
                    return;
                }
                // The awaits below have no ConfigureAwait, so they resume through the current
                // context; a dispatcher context is installed when none exists.
                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                }
                var info = await PilotIceServiceInitializer.GetTaskService().GetTaskInfoAsync(new Id(task.Id));
                // No info for the task ends the click silently.
                if (info == null)
                {
                    return;
                }
                // The plan is checked before the work, so a task missing both shows only the plan
                // warning.
                if (info.PlanId == Id.Empty)
                {
                    MessageBox.Show(Resources.PlanIsNotSet, Resources.Warning, MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                    return;
                }
                if (info.WorkId == Guid.Empty)
                {
                    MessageBox.Show(Resources.WorkIsNotSet, Resources.Warning, MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    return;
                }

                if (SyrelinPlugin.Instance == null) return;
                if (SynchronizationContext.Current == null)
                {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext());
                }
                // By this point the plan id and work id are both known to be non-empty.
                await SyrelinPlugin.Instance.OnButtonClickAsync("SYRELIN", info);
            }
            
        }
    }
}

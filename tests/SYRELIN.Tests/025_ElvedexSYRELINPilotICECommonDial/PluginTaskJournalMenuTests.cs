using System.Linq;
using Ascon.Pilot.SDK;
using Ru.SYRELIN.Localization.Properties;
using SYRELIN.Tests.PilotIceServices;
using Xunit;
using PilotHost;
using IntegratorMenu = Elvedex.SYRELIN.PilotICE.Integrator.Plugins.SyrelinPluginTaskJournalMenu;
using TaskJournalMenu = Elvedex.SYRELIN.PilotICE.TaskJournal.Plugins.SyrelinPluginTaskJournalMenu;

namespace SYRELIN.Tests.PilotIceCommon
{
    /// <summary>
    /// Jobs 1.3 and the task journal: the task menus that the plug-ins export on PluginTaskJournalMenu.
    /// </summary>
    public class PluginTaskJournalMenuTests
    {
        /// <summary>
        /// For one selected task the journal item stands once however many plug-ins build the
        /// menu, and the integrator adds "select work" after it; for no or several tasks nothing.
        /// </summary>
        [Fact]
        public void ItemsAreOfferedForOneSelectedTask()
        {
            var client = new PilotConfiguration().Client;
            var taskType = client.Types.Single(t => t.Name == "task_simple");
            var first = client.Modifier.Create(SystemObjectIds.RootObjectId, taskType).DataObject;
            var second = client.Modifier.Create(SystemObjectIds.RootObjectId, taskType).DataObject;
            client.Modifier.Apply();
            var menus = new Elvedex.SYRELIN.PilotICE.Common.Plugins.PluginTaskJournalMenu[]
            {
                new TaskJournalMenu(client.Repository, client.Modifier, client.TabServiceProvider, client.EventAggregator,
                    client.DialogService, client.TaskModifier, client.LicenseManager, client.SearchService, client.FileProvider),
                new IntegratorMenu(client.Repository, client.Modifier, client.TabServiceProvider, client.EventAggregator,
                    client.DialogService, client.TaskModifier, client.LicenseManager, client.SearchService, client.FileProvider)
            };

            var one = new MenuBuilder();
            foreach (var menu in menus)
            {
                menu.Build(one, new TasksViewContext2(new[] { first }));
            }
            var linked = new MenuBuilder();
            menus[0].Build(linked, new LinkedTasksContext2(new[] { first }));
            var two = new MenuBuilder();
            menus[1].Build(two, new TasksViewContext2(new[] { first, second }));

            Assert.Equal(new[] { "SYRELINTaslJournal", "OpenLinkedPlan" }, one.ItemNames);
            Assert.Equal(new[] { Resources.TaskJournal, Resources.SelectWork }, one.Items.Select(i => i.Header));
            Assert.Equal(new[] { "SYRELINTaslJournal" }, linked.ItemNames);
            Assert.Empty(two.ItemNames);
        }
    }
}

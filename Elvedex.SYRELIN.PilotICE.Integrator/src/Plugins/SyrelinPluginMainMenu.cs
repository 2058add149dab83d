/*
 * Adds a top-level menu item with help and about entries to the Pilot main menu. The parent item
 * is created only if no item of that name exists yet. OnMenuItemClick dispatches on the child item
 * names.
 */
using System.ComponentModel.Composition;
using System.Linq;

using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using Elvedex.SYRELIN.Application.Helpers;

using Resources = Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.PilotICE.Integrator.Plugins
{
    [Export(typeof(IMenu<MainViewContext>))]
    public class SyrelinPluginMainMenu : IMenu<MainViewContext>
    {
        public void Build(IMenuBuilder builder, MainViewContext context)
        {
            ConfigHelper.SetCultureInThread();

            if (!builder.ItemNames.Contains("SYRELINMain"))
            {
                builder.AddItem("SYRELINMain", 1).WithHeader("SYRELIN");
            }

            var item = builder.GetItem("SYRELINMain");
            // item.Count is read before each add, so each child goes after the existing ones. The
            // names must match the switch cases below.
            item.AddItem("SYRELINHelp", item.Count).WithHeader(Resources.Resources.PlanningModuleHelp);
            item.AddItem("SYRELINAbout", item.Count).WithHeader(Resources.Resources.AboutPlanningModule);
        }

        public void OnMenuItemClick(string name, MainViewContext context)
        {
            switch (name)
            {
                case "SYRELINHelp":
                    Helper.ShowHelp();
                    break;
                case "SYRELINAbout":
                    Helper.ShowAboutDialog(null);
                    break;
            }
        }
    }
}

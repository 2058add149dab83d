/*
 * Adds a "SYRELIN" menu to the main window with Help and About entries, and opens the matching
 * dialog when one of them is clicked. The class is exported through MEF as a main-view menu, and
 * the host calls Build to create the items and then OnMenuItemClick with the name of the clicked
 * item.
 */
using System.ComponentModel.Composition;
using Ascon.Pilot.SDK.Menu;
using Elvedex.SYRELIN.Application.Helpers;
using Ru.SYRELIN.Localization.Properties;
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotICE.Integrator.Plugins
{
    [Export(typeof(IMenu<MainViewContext>))]
    public class SyrelinPluginMainMenu : IMenu<MainViewContext>
    {
        public void Build(IMenuBuilder builder, MainViewContext context) 
        {
            // The thread culture is set before any Resources header is read.
            ConfigHelper.SetCultureInThread();
            builder.AddItem("SYRELINMain", 1).WithHeader("SYRELIN");
            builder.GetItem("SYRELINMain").AddItem("SYRELINHelp", 0).WithHeader(Resources.PlanningModuleHelp);
            // Child items reuse the "SYRELINMain" name, so a click arrives here by these names.
            builder.GetItem("SYRELINMain").AddItem("SYRELINAbout", 1).WithHeader(Resources.AboutPlanningModule);
        }

        public void OnMenuItemClick(string name, MainViewContext context)
        {
            // Names not listed below, including "SYRELINMain" itself, fall through and do nothing.
            switch (name)
            {
                case "SYRELINHelp":
                    Helper.ShowHelp();
                    break;

                case "SYRELINAbout":
                    Helper.ShowAboutDialog();
                    break;

            }
        }
    }
}

/*
 * Exported through MEF as a main-menu extension. It adds a SYRELIN menu with help and about
 * entries and passes their clicks to Helper.
 */
using System.ComponentModel.Composition;
using SYRELIN;
using Ascon.Pilot.SDK;
using ServicesLocalization = Ru.SYRELIN.Localization;

namespace Elvedex.SYRELIN.PilotICE.Integrator
{
    [Export(typeof(IMainMenu))]
    public class SyrelinPluginMainMenu : IMainMenu
    {
        public void BuildMenu(IMenuHost menuHost)
        {
            // Top-level "SYRELIN" entry. The sortIndex values place Help (0) before About (1).
            menuHost.AddItem("SYRELINMain", "SYRELIN", null, sortIndex: 1);
            // Captions come from localized resources. The second argument is the internal name
            // that OnMenuItemClick switches on.
            menuHost.AddSubItem("SYRELINMain", "SYRELINHelp", ServicesLocalization.Properties.Resources.PlanningModuleHelp, null, sortIndex: 0);
            menuHost.AddSubItem("SYRELINMain", "SYRELINAbout", ServicesLocalization.Properties.Resources.AboutPlanningModule, null, sortIndex: 1);
        }

        /// <summary>
        /// Matches on the names given to AddSubItem. Clicks on the top-level entry, or on any other
        /// name, fall through with no action.
        /// </summary>
        public void OnMenuItemClick(string itemName)
        {
            switch (itemName)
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

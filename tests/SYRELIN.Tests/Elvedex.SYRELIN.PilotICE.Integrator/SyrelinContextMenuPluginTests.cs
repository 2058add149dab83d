/*
 * `SyrelinContextMenuPlugin` adds its "go to plan" item, after the items already in the menu, only
 * when exactly one object of a project type is selected. A plan folder, or the project selected
 * twice, adds nothing.
 */
using System.Linq;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.PilotICE.Integrator.Plugins;
using PilotHost;
using Ru.SYRELIN.Localization.Properties;
using SYRELIN.Tests.PilotIceServices;
using Xunit;

namespace SYRELIN.Tests.PilotIceIntegrator
{
    /// <summary>
    /// The objects view offers "go to plan" for one selected Pilot project.
    /// </summary>
    public class SyrelinContextMenuPluginTests
    {
        [Fact]
        public void GoToPlanIsOfferedForOneSelectedProjectOnly()
        {
            var client = new PilotConfiguration().Client;
            // A type flagged as a project, which the plug-in looks for.
            var projectType = client.AddType("project", isProject: true);
            var project = client.Modifier.Create(SystemObjectIds.RootObjectId, projectType).DataObject;
            var folder = client.Modifier.Create(SystemObjectIds.RootObjectId, client.Types.Single(t => t.Name == "SYRELIN_Plan_Folder")).DataObject;
            client.Modifier.Apply();
            var plugin = new SyrelinContextMenuPlugin();

            MenuBuilder Build(params IDataObject[] selected)
            {
                var builder = new MenuBuilder();
                // Two items already in the menu show the plug-in's item is appended after them.
                builder.AddItem("Open", 0);
                builder.AddItem("Delete", 1);
                plugin.Build(builder, new ObjectsViewContext(selected));
                return builder;
            }

            var menu = Build(project);
            Assert.Equal(new[] { "Open", "Delete", "SyrelinProjectLinkMenuItem" }, menu.ItemNames);
            Assert.Equal(Resources.GoToPlan, menu.Items.Last().Header);
            // A count of 2 means only the two pre-existing items, so nothing was added.
            Assert.Equal(2, Build(folder).Count);
            Assert.Equal(2, Build(project, project).Count);
        }
    }
}

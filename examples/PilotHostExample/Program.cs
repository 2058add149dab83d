using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ascon.Pilot.SDK;
using Ascon.Pilot.SDK.Menu;
using PilotHost;

namespace PilotHostExample
{
    /// <summary>
    /// Does the Pilot-ICE client's part for the SYRELIN plug-ins and no more: it composes the plug-in
    /// assemblies with MEF over the in-memory client of stubs/PilotHost, tells them the client has
    /// loaded, builds the new-tab page and the menus, presses every button, and shows the opened tabs
    /// under a menu bar whose items call the plug-ins that added them.
    /// </summary>
    public static class Program
    {
        private static readonly string[] PluginAssemblies =
        {
            "Elvedex.SYRELIN.PilotICE.Integrator", "Elvedex.SYRELIN.PilotIce.Configurator",
            "Elvedex.SYRELIN.PilotIce.Importer", "Elvedex.SYRELIN.PilotICE.ProgressReporter",
            "Elvedex.SYRELIN.PilotICE.TaskJournal"
        };

        [STAThread]
        public static void Main()
        {
            var client = CreateClient();

            // The client's services, as the plug-ins' importing constructors take them.
            var catalog = new AggregateCatalog(PluginAssemblies.Select(name =>
                new AssemblyCatalog(Path.Combine(AppContext.BaseDirectory, name + ".dll"))));
            var container = new CompositionContainer(catalog);
            container.ComposeExportedValue<IObjectsRepository>(client.Repository);
            container.ComposeExportedValue<IObjectModifier>(client.Modifier);
            container.ComposeExportedValue<ITabServiceProvider>(client.TabServiceProvider);
            container.ComposeExportedValue<IEventAggregator>(client.EventAggregator);
            container.ComposeExportedValue<IPilotDialogService>(client.DialogService);
            container.ComposeExportedValue<ITaskModifier>(client.TaskModifier);
            container.ComposeExportedValue<ILicenseManager>(client.LicenseManager);
            container.ComposeExportedValue<ISearchService>(client.SearchService);
            container.ComposeExportedValue<IFileProvider>(client.FileProvider);

            var application = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            application.Startup += async (sender, args) => await RunAsync(client, container);
            application.Exit += (sender, args) => client.EventAggregator.Publish(new UnloadedEventArgs());
            application.Run();
        }

        private static async Task RunAsync(PilotClient client, CompositionContainer container)
        {
            var newTabPages = container.GetExportedValues<INewTabPage>().ToList();
            var mainMenus = container.GetExportedValues<IMenu<MainViewContext>>().ToList();
            var objectMenus = container.GetExportedValues<IMenu<ObjectsViewContext>>().ToList();
            var taskMenus = container.GetExportedValues<IMenu<TasksViewContext2>>().ToList();
            client.EventAggregator.Publish(new LoadedEventArgs());

            // The menus: each plug-in builds its part on the client's menu, and a click goes to the plug-in that added the item.
            var task = client.Modifier.Create(SystemObjectIds.RootObjectId, client.Types.Single(t => t.Name == "task_simple"));
            task.SetAttribute("title", "Example task");
            var project = client.Modifier.Create(SystemObjectIds.RootObjectId, client.Types.Single(t => t.Name == "project"));
            project.SetAttribute("title", "Example project");
            client.Modifier.Apply();
            var menuBar = new Menu();
            AddMenu(menuBar, null, mainMenus, new MainViewContext());
            AddMenu(menuBar, "Task: Example task", taskMenus, new TasksViewContext2(new[] { task.DataObject }));
            AddMenu(menuBar, "Project: Example project", objectMenus, new ObjectsViewContext(new[] { project.DataObject }));

            // Each button is pressed on its own new-tab page, which the plug-in closes before it opens its tab.
            foreach (var page in newTabPages)
            {
                // The client builds the page each time it is shown; a plug-in that is still starting adds nothing yet.
                var host = new NewTabPageHost();
                for (var i = 0; i < 50 && host.Buttons.Count == 0; i++)
                {
                    page.BuildNewTabPage(host);
                    await Task.Delay(host.Buttons.Count == 0 ? 100 : 0);
                }

                foreach (var button in host.Buttons)
                {
                    Console.WriteLine($"Button {button.Title} ({button.Name})");
                    client.TabServiceProvider.OpenTabPage("New tab", null, true);
                    page.OnButtonClick(button.Name);
                    // OnButtonClick returns at its first await; the tab opens when the plug-in is done.
                    for (var i = 0; i < 600 && !client.TabServiceProvider.GetTabPageTitles().Contains(button.Title); i++)
                    {
                        await Task.Delay(100);
                    }
                }
            }

            client.TabServiceProvider.CloseTabPage("New tab");
            var tabs = new TabControl();
            foreach (var title in client.TabServiceProvider.GetTabPageTitles())
            {
                Console.WriteLine("Tab " + title);
                tabs.Items.Add(new TabItem { Header = title, Content = client.TabServiceProvider.GetTabPageContent(title) });
            }

            var content = new DockPanel();
            DockPanel.SetDock(menuBar, Dock.Top);
            content.Children.Add(menuBar);
            content.Children.Add(tabs);
            var window = new Window { Title = "Pilot-ICE (PilotHostExample)", Content = content, Width = 1200, Height = 800 };
            // Closing the window closes the tabs, as the client does, so the plug-ins release their views.
            window.Closing += (sender, args) => client.TabServiceProvider.GetTabPageTitles().ToList().ForEach(client.TabServiceProvider.CloseTabPage);
            Application.Current.MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// Builds the plug-ins' menus on one menu, as the client does, and shows it in the menu bar: under
        /// <paramref name="header"/>, or at the top for the main menu. A click calls OnMenuItemClick of the
        /// plug-in whose Build added the item.
        /// </summary>
        private static void AddMenu<TContext>(Menu menuBar, string header, IEnumerable<IMenu<TContext>> menus, TContext context)
        {
            var builder = new MenuBuilder();
            var clicks = new Dictionary<string, Action>();
            foreach (var menu in menus)
            {
                var before = ItemNames(builder).ToList();
                menu.Build(builder, context);
                foreach (var name in ItemNames(builder).Except(before))
                {
                    clicks[name] = () => menu.OnMenuItemClick(name, context);
                }
            }

            Console.WriteLine((header ?? "Main menu") + ": " + string.Join(", ", ItemNames(builder)));
            var items = ToMenuItems(builder, clicks);
            if (header == null)
            {
                items.ForEach(item => menuBar.Items.Add(item));
                return;
            }

            var parent = new System.Windows.Controls.MenuItem { Header = header };
            items.ForEach(item => parent.Items.Add(item));
            menuBar.Items.Add(parent);
        }

        private static IEnumerable<string> ItemNames(MenuBuilder builder)
        {
            return builder.Items.SelectMany(item => ItemNames(item.SubMenu).Prepend(item.Name));
        }

        private static List<System.Windows.Controls.MenuItem> ToMenuItems(MenuBuilder builder, Dictionary<string, Action> clicks)
        {
            return builder.Items.Select(item =>
            {
                var menuItem = new System.Windows.Controls.MenuItem { Header = item.Header };
                ToMenuItems(item.SubMenu, clicks).ForEach(subItem => menuItem.Items.Add(subItem));
                if (item.SubMenu.Count == 0)
                {
                    menuItem.Click += (sender, args) => clicks[item.Name]();
                }

                return menuItem;
            }).ToList();
        }

        /// <summary>
        /// A client with the SYRELIN object types and a task type, and an administrator working in it.
        /// </summary>
        private static PilotClient CreateClient()
        {
            var client = new PilotClient();
            foreach (var name in new[]
                     {
                         "SYRELIN_Root", "SYRELIN_Schedule", "SYRELIN_Work_Dictionary", "SYRELIN_Role_Container", "SYRELIN_Role",
                         "SYRELIN_Global_Resource_Pool", "SYRELIN_Data_Version", "SYRELIN_Layout_Container", "SYRELIN_Layout",
                         "SYRELIN_Custom_Field_Description_Container", "SYRELIN_Custom_Field_Description",
                         "SYRELIN_Custom_Field_Container", "SYRELIN_Custom_Field", "SYRELIN_Journal_Record_Container",
                         "SYRELIN_Journal_Record", "SYRELIN_Event_Log_Container", "SYRELIN_Event_Log_Record",
                         "SYRELIN_Plan_Folder", "SYRELIN_Plan", "task_simple"
                     })
            {
                client.AddType(name);
            }

            client.AddType("project", isProject: true);

            var company = client.AddOrganisationUnit("Company");
            var chief = client.AddOrganisationUnit("Chief", company.Id, isPosition: true, isChief: true);
            client.CurrentPerson = client.AddPerson("admin", "Administrator", true, chief.Id);
            return client;
        }
    }
}

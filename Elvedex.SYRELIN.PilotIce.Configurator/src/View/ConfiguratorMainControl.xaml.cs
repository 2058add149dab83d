/*
 * Hosts the configurator's pages in a WPF Frame and keeps a left-panel control in step with them.
 * The constructor installs a custom localization manager and registers this frame's navigation
 * service as the configurator navigation manager. After each navigation the new content's model
 * goes to the panel, and Dispose tears the configurator navigation manager down.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Data.Models;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.PilotIce.Configurator.View
{
    public partial class ConfiguratorMainControl : Frame, IDisposable
    {
        private readonly ILeftPanelControl _configuratorMainMenu;

        public ConfiguratorMainControl(ILeftPanelControl configuratorMainMenu)
        {
            this.InitializeComponent();
            this._configuratorMainMenu = configuratorMainMenu;
            LocalizationManager.Manager = new CustomLocalizationManager();
            NavigationManager.CreateConfiguratorNavigationManager(this.NavigationService, this, null);
        }

        public void Dispose()
        {
            NavigationManager.Dispose(NavigationType.Configurator);
        }

        private void ConfiguratorMainControl_OnNavigated(object sender, NavigationEventArgs args)
        {
            this._configuratorMainMenu.Model = ConfiguratorMainControl.GetPageModel(args.Content);
        }

        private static object GetPageModel(object obj)
        {
            // Content that is not a Page is passed on as it is, so the panel receives either the
            // raw content or a page's DataContext.
            if (!(obj is Page page))
            {
                return obj;
            }
            return page.DataContext;
        }
    }
}

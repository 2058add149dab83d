/*
 * A navigation frame that hosts the configurator pages and keeps the left menu in step with them.
 * The constructor creates the configurator navigation manager over this frame's NavigationService.
 * After each navigation, the new page's model is handed to the menu. Dispose tears down the
 * navigation manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Telerik.Windows.Controls;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;

namespace Elvedex.SYRELIN.PilotIce.Configurator.View
{
   /// <summary>
   /// Логика взаимодействия для ConfiguratorMainControl.xaml
   /// </summary>
   public partial class ConfiguratorMainControl : Frame, IDisposable
   {
      private readonly ILeftPanelControl _configuratorMainMenu;

      public ConfiguratorMainControl(ILeftPanelControl configuratorMainMenu)
      {
         InitializeComponent();

         _configuratorMainMenu = configuratorMainMenu;
         LocalizationManager.Manager = new CustomLocalizationManager();
         NavigationManager.CreateConfiguratorNavigationManager(NavigationService, this);
      }

      public void Dispose()
      {
         NavigationManager.Dispose();
      }

      private void ConfiguratorMainControl_OnNavigated(object sender, NavigationEventArgs args)
      {
         // The menu control shows a command view for the model it receives.
         _configuratorMainMenu.Model = GetPageModel(args.Content);
      }

      /// <summary>
      /// For a Page, the result is its DataContext. Any other content, including null, is returned
      /// as it is.
      /// </summary>
      private static object GetPageModel(object obj)
      {
         var page = obj as Page;
         return page != null ? page.DataContext : obj;
      }
   }
}

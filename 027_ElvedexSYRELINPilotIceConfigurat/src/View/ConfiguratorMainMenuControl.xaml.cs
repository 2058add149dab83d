/*
 * The left menu panel shows whatever model is assigned to it as its content. Implicit data
 * templates are registered for the resource-role and permission-role view models. WPF therefore
 * renders those models as MenuCommandsView, with the model as that view's DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.View;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;

namespace Elvedex.SYRELIN.PilotIce.Configurator.View
{
   /// <summary>
   ///    Логика взаимодействия для ConfiguratorMainMenuControl.xaml
   /// </summary>
   public partial class ConfiguratorMainMenuControl : ILeftPanelControl
   {
      public ConfiguratorMainMenuControl()
      {
         // The templates are added before InitializeComponent, so they are in the resource
         // dictionary when the XAML loads.
         AddDataTemplateToResources<ResourcesRolesViewModel>();
         AddDataTemplateToResources<PermissionsRolesViewModel>();
         InitializeComponent();
      }

      /// <summary>
      /// The property is write-only. Setting it replaces Content, and WPF then picks the template
      /// keyed by the value's type.
      /// </summary>
      public object Model
      {
         set
         {
            Content = value;
         }
      }

      private void AddDataTemplateToResources<TViewModel>()
      {
         var viewModelType = typeof(TViewModel);
         AddDataTemplateToResources(viewModelType);
      }

      /// <summary>
      /// The template is keyed with a DataTemplateKey, which makes it implicit for that type. Its
      /// empty Binding sets the MenuCommandsView DataContext to the model itself.
      /// ResourceDictionary.Add throws if the same type is registered twice.
      /// </summary>
      private void AddDataTemplateToResources(Type viewModelType)
      {
         var viewModelDataTemplate = new DataTemplate
         {
            DataType = viewModelType
         };

         var factory = new FrameworkElementFactory(typeof(MenuCommandsView));
         factory.SetBinding(DataContextProperty, new System.Windows.Data.Binding());
         viewModelDataTemplate.VisualTree = factory;
         Resources.Add(new DataTemplateKey(viewModelType), viewModelDataTemplate);
      }
   }
}

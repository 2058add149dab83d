/*
 * Left-panel control that shows whatever model the main frame pushes into it. Setting Model
 * replaces Content, and WPF then picks the implicit DataTemplate registered here for that model's
 * type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.View;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;

namespace Elvedex.SYRELIN.PilotIce.Configurator.View
{
    public partial class ConfiguratorMainMenuControl : UserControl, ILeftPanelControl
    {
        public object Model
        {
            set
            {
                this.Content = value;
            }
        }

        public ConfiguratorMainMenuControl()
        {
            this.AddDataTemplateToResources<ResourcesRolesViewModel>();
            this.AddDataTemplateToResources<PermissionsRolesViewModel>();
            this.InitializeComponent();
        }

        private void AddDataTemplateToResources<TViewModel>()
        {
            this.AddDataTemplateToResources(typeof(TViewModel));
        }

        /// <summary>
        /// Each template builds a MenuCommandsView whose DataContext is bound to the templated item
        /// itself, since a Binding with no path means the item. Only the two roles view models get
        /// a template from this control.
        /// </summary>
        private void AddDataTemplateToResources(Type viewModelType)
        {
            DataTemplate dataTemplate = new DataTemplate
            {
                DataType = viewModelType
            };
            FrameworkElementFactory frameworkElementFactory = new FrameworkElementFactory(typeof(MenuCommandsView));
            frameworkElementFactory.SetBinding(FrameworkElement.DataContextProperty, new Binding());
            dataTemplate.VisualTree = frameworkElementFactory;
            // DataTemplateKey compares by type, so registering the same view model type twice
            // makes ResourceDictionary.Add throw ArgumentException.
            this.Resources.Add(new DataTemplateKey(viewModelType), dataTemplate);
        }
    }
}

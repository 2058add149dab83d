/*
 * Hosts a view model in a left panel and shows it through a shared command-menu view. The
 * constructor registers, for each of eight view model types, an implicit DataTemplate keyed by
 * that type. When Model sets Content to an instance of one of those types, WPF renders a
 * MenuCommandsView for it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.DashBoard;
using Elvedex.SYRELIN.Application.ViewModel.Permissions;
using Elvedex.SYRELIN.Application.ViewModel.ResourcePlan;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.Application.View;

namespace Elvedex.SYRELIN.Application
{
	public partial class MainMenuControl : UserControl, ILeftPanelControl
	{
		public MainMenuControl()
		{
			InitializeComponent();

			AddDataTemplateToResources<PlanListViewModel>();
			AddDataTemplateToResources<PlanViewModel>();
			AddDataTemplateToResources<ResourcesLoadViewModel>();
            AddDataTemplateToResources<ResourceListViewModel>();
			AddDataTemplateToResources<TasksViewModel>();
			AddDataTemplateToResources<DashBoardViewModel>();
			AddDataTemplateToResources<TaskMainWindowViewModel>();
			AddDataTemplateToResources<PermissionsRolesViewModel>();
		}

		private void AddDataTemplateToResources<TViewModel>()
		{
			System.Type mobileViewModelType = typeof (TViewModel);

			AddDataTemplateToResources(mobileViewModelType);
		}

		private void AddDataTemplateToResources(System.Type viewModelType)
		{
			var mobileDataTemplate = new DataTemplate {DataType = viewModelType};
			var mobileFrameworkElementFactory = new FrameworkElementFactory(typeof (MenuCommandsView));
			// An empty Binding has no path, so DataContext becomes the templated item itself,
			// which is the view model.
			mobileFrameworkElementFactory.SetBinding(DataContextProperty, new System.Windows.Data.Binding());
			mobileDataTemplate.VisualTree = mobileFrameworkElementFactory;
			// Resources.Add throws if the same view model type is registered twice.
			Resources.Add(new DataTemplateKey(viewModelType), mobileDataTemplate);
		}

		/// <summary>
		/// contained view model
		/// </summary>
		public object Model
		{								
			set { Content = value; }
		}
	}
}

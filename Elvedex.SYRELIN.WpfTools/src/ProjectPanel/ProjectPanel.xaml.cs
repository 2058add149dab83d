/*
 * Code-behind for a panel with a tool bar area and a dock panel that holds one view container.
 * ToolBarItems exposes the tool panel's own child collection, so elements added to it appear in
 * the tool bar. The tool bar is collapsed whenever it has no children, which is checked on load
 * and on binding source updates.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Elvedex.SYRELIN.WpfTools.ProjectPanel
{
	public partial class ProjectPanel
	{
		public static readonly DependencyProperty ToolBarItemsProperty = DependencyProperty.Register(
			"ToolBarItems", typeof (UIElementCollection), typeof (ProjectPanel));

		public ProjectPanel()
		{
			InitializeComponent();
			SetValue(ToolBarItemsProperty, toolPanel.Children);
		}

		public UIElementCollection ToolBarItems
		{
			get { return (UIElementCollection) GetValue(ToolBarItemsProperty); }
			set { SetValue(ToolBarItemsProperty, value); }
		}

		public void RemoveTreeViewContainer()
		{
			dockPanelForTreeView.Children.Clear();
		}

		public void SetViewContainer(UIElement viewContainer)
		{
			DockPanel.SetDock(viewContainer, Dock.Top);
			// Clearing first keeps only the latest container docked.
			dockPanelForTreeView.Children.Clear();
			dockPanelForTreeView.Children.Add(viewContainer);
		}

		private void PureToolBar_SourceUpdated(object sender, DataTransferEventArgs e)
		{
			CheckToolBarVisibility();
		}

		private void ToolPanel_Loaded(object sender, RoutedEventArgs e)
		{
			CheckToolBarVisibility();
		}

		private void CheckToolBarVisibility()
		{
			toolPanel.Visibility = toolPanel.Children.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}

/*
 * Adds a new project or edits an existing project's properties. Both public constructors build a
 * ProjectViewModel that holds the given list of projects and pass it to a private constructor,
 * which sets up the window and data context. Each public constructor then sets the title and apply
 * button text from localized resources. On apply, the view model's Project is exposed through the
 * Project property and DialogResult becomes true.
 */
using System.Collections.Generic;
using System.Windows;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Application.ViewModel;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Interaction logic for ProjectDialog.xaml
    /// </summary>
	public partial class ProjectDialog : Window
	{
		private readonly IProjectService _projectService;
		public Project Project { get; private set; }

		private readonly ProjectViewModel _viewModel;

        public ProjectDialog(IEnumerable<ProjectViewModel> projects, IProjectService projectService)
            : this(new ProjectViewModel(projectService) {Projects = projects})
        {
			_projectService = projectService;
			window.Title = Ru.SYRELIN.Localization.Properties.Resources.AddProjectTitle;
			applyButton.Content = Ru.SYRELIN.Localization.Properties.Resources.Add;
        }

        public ProjectDialog(Project project, IEnumerable<ProjectViewModel> projects, IProjectService projectService)
            : this(new ProjectViewModel(project, projectService) {Projects = projects})
        {
			window.Title = Ru.SYRELIN.Localization.Properties.Resources.ProjectPropertiesTitle;
			applyButton.Content = Ru.SYRELIN.Localization.Properties.Resources.Save;
		}

        private ProjectDialog(ProjectViewModel viewModel)
        {
            InitializeComponent();
            InitNameTextBox();

            _viewModel = viewModel;
            DataContext = _viewModel;
        }

        private void InitNameTextBox()
        {
            projectNameTextBox.Focus();
            projectNameTextBox.TextChanged += TextChanged;
        }

        /// <summary>
        /// Runs once: on the first text change after construction it puts the caret after the last
        /// character, then unsubscribes so that later edits leave the caret where the user puts it.
        /// </summary>
        private void TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            projectNameTextBox.Select(projectNameTextBox.Text.Length, 0);
            projectNameTextBox.TextChanged -= TextChanged;
        }

        private void OnApplyButtonClick(object sender, RoutedEventArgs args)
		{
				Project = _viewModel.Project;
				DialogResult = true;
		}
	}
}

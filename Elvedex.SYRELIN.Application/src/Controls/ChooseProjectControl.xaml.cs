/*
 * Lets the user pick a project or clear the choice, and exposes the pick through the bindable
 * Project property. Choosing from the list goes through the dialog service, and the result is
 * wrapped in a new ProjectViewModel. Clearing stores a ProjectViewModel over an EmptyProject.
 * Whenever Project changes, the change callback moves the PropertyChanged subscription to the new
 * view model. It also keeps WithoutProjectButton enabled only while the current project has an Id.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Interaction logic for ChooseProjectControl.xaml
    /// </summary>
    public partial class ChooseProjectControl : UserControl
    {
        private readonly IProjectService _projectService;
        private readonly IDialogService _dialogService;

        public static readonly DependencyProperty ProjectProperty =
            DependencyProperty.Register("Project", typeof(ProjectViewModel), typeof (ChooseProjectControl),
                new PropertyMetadata(null, OnPropertyChangedCallback));

        public static readonly DependencyProperty ProjectListProperty =
            DependencyProperty.Register(nameof(ProjectList), typeof(IList<IProjectTreeItem>), typeof(ChooseProjectControl),
                new PropertyMetadata(null));

        public IList<IProjectTreeItem> ProjectList
        {
            get { return (IList<IProjectTreeItem>)GetValue(ProjectListProperty); }
            set { SetValue(ProjectListProperty, value); }
        }

        public ChooseProjectControl()
        {
            InitializeComponent();
            // Services come from the navigation manager's shared provider, so this needs
            // NavigationManager.Instance to be set up before the XAML creates the control.
            var services = NavigationManager.Instance.Services;
            _projectService = services.GetService<IProjectService>();
            _dialogService = services.GetService<IDialogService>();
        }

        public ProjectViewModel Project
        {
            get
            {
                return (ProjectViewModel)GetValue(ProjectProperty);
            }
            set
            {
                SetValue(ProjectProperty, value);
            }
        }

        /// <summary>
        /// This runs for every change of Project, including bindings that call SetValue directly
        /// without the CLR setter. Detaching from the old view model first stops a replaced project
        /// from still toggling the button.
        /// </summary>
        private static void OnPropertyChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var control = (ChooseProjectControl)source;
            var oldValue = (ProjectViewModel)args.OldValue;
            var newValue = (ProjectViewModel)args.NewValue;
            if (oldValue != null)
            {
                oldValue.PropertyChanged -= control.ProjectOnPropertyChanged;
            }
            // A null project or one without an Id, such as the EmptyProject wrapper, disables the
            // button.
            control.WithoutProjectButton.IsEnabled = newValue != null && newValue.Id.HasValue;
            if (newValue != null)
            {
                newValue.PropertyChanged += control.ProjectOnPropertyChanged;
            }

        }

        /// <summary>
        /// This keeps the button in step when the Id of the same view model changes later, without
        /// Project itself being reassigned.
        /// </summary>
        private void ProjectOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var project = (ProjectViewModel)sender;
            WithoutProjectButton.IsEnabled = project.Id.HasValue;
        }

        private void ProjectListClick(object sender, RoutedEventArgs e)
        {
            // The current Id goes to the dialog. A result that is not a Project, null included,
            // returns early and leaves Project unchanged.
            var project = _dialogService.OpenProjectDialog(Project.Id) as Project;
            if (project == null)
            {
                return;
            }
            // Assigning through the property runs OnPropertyChangedCallback, which rewires the
            // subscription and the button state.
            Project = new ProjectViewModel(project, _projectService);
        }

        private void WithoutProjectClick(object sender, RoutedEventArgs e)
        {
            Project = new ProjectViewModel(new EmptyProject(), _projectService);
        }

        /// <summary>
        /// Marking all text input as handled keeps the user from typing into the control's text
        /// field.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Key presses are swallowed too, so keys that edit without producing text are blocked as
        /// well.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }
    }
}

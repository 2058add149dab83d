/*
 * A dialog shows every known resource as a check box, ticking those already in the project, and
 * reports the ticked ones back. The constructor fills the list, OkClick closes the dialog with a
 * true result, and the caller then reads ProgectResources.
 */
using Elvedex.SYRELIN.Data.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Логика взаимодействия для ResourceDialog.xaml
    /// </summary>
    public partial class ResourceDialog : Window
    {
        public ResourceDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A resource counts as already in the project when a project resource has the same Name,
        /// not the same object; projectResources is searched once for each resource.
        /// </summary>
        public ResourceDialog(IEnumerable<Resource> allResources, IEnumerable<Resource> projectResources)
        {
            InitializeComponent();

            // заполняем список ресурсов, отмечая галочку выбранные в проект
            var checkBoxs = allResources.Select(resource => new CheckBox()
            {
                Content = resource.Name,
                IsChecked = projectResources.Any(r => r.Name == resource.Name),
                Tag = resource
            });

            foreach (var checkBox in checkBoxs)
                listBox.Items.Add(checkBox);
        }

        public List<Resource> ProgectResources
        {
            get
            {
                // Each list item must be a CheckBox carrying its Resource in Tag; IsChecked is
                // nullable, so comparing with true leaves out unset boxes.
                return listBox.Items.Cast<CheckBox>()
                    .Where(checkBox => checkBox.IsChecked == true)
                    .Select(checkBox => (Resource)checkBox.Tag)
                    .ToList();
            }
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }
    }
}

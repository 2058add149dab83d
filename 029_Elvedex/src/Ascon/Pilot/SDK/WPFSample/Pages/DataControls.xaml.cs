/*
 * Builds sample project data for a page when it loads, then binds the page to itself so the XAML
 * can read the Projects list. Project is a plain data class whose Subprojects list lets projects
 * nest.
 */
namespace Ascon.Pilot.SDK.WPFSample.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DataControls.xaml
    /// </summary>
    public partial class DataControls : UserControl
    {
        public DataControls()
        {
            InitializeComponent();
            Loaded += DataControlsLoaded;
        }

        /// <summary>
        /// Null until the Loaded handler runs; the private setter means only this control fills it.
        /// </summary>
        public List<Project> Projects { get; private set; }

        private void DataControlsLoaded(object sender, RoutedEventArgs e)
        {
            Projects = new List<Project>();

            // Five projects, i = 0..4: even indexes (0, 2, 4) are marked verified, and Created
            // goes back i days, so Project #3 is dated three days before now. Each project gets
            // one child named "Subproject".
            for (var i = 0; i < 5; i++)
            {
                Projects.Add(new Project
                                 {
                                     Name = "Project #" + i,
                                     IsVerifyed = i % 2 == 0,
                                     Created = DateTime.Now.AddDays(-i),
                                     Subprojects = new List<Project>
                                                       {
                                                           new Project { Name = "Subproject" }
                                                       }
                                 });
            }
            
            // Assigned after the list is built, so bindings read the filled Projects list.
            DataContext = this;
        }
    }

    public class Project
    {
        public string Name { get; set; }

        public bool IsVerifyed { get; set; }

        public DateTime Created { get; set; }

        public List<Project> Subprojects { get; set; }
    }
}

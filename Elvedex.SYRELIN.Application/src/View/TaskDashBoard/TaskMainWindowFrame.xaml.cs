/*
 * Hosts any model object as this WPF control's content and disposes that model with the control.
 */
using System;
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.View.TaskDashBoard
{
    /// <summary>
    /// Interaction logic for TaskMainWindowFrame.xaml
    /// </summary>
    public partial class TaskMainWindowFrame : UserControl, IDisposable
    {
        public TaskMainWindowFrame()
        {
            InitializeComponent();
        }

        public TaskMainWindowFrame(object model) : this()
        {
            Model = model;
        }

        /// <summary>
        /// Backed by Content, so setting it replaces whatever the XAML placed there.
        /// </summary>
        public object Model 
        {
            get => this.Content;
            set => this.Content = value;
        }

        /// <summary>
        /// Only content implementing IDisposable is disposed; other content is left alone.
        /// </summary>
        public void Dispose()
        {
            (Model as IDisposable)?.Dispose();
        }
    }
}

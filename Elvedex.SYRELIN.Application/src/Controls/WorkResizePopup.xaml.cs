/*
 * A WPF user control that loads its paired XAML layout and exposes one bindable dependency
 * property, Model, holding a TaskResizeTracker.
 */
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.View;

namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Interaction logic for WorkResizePopup.xaml
    /// </summary>
    public partial class WorkResizePopup : UserControl
    {
        public WorkResizePopup()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model",
          typeof(TaskResizeTracker), typeof(WorkResizePopup));

        public TaskResizeTracker Model
        {
            // SetValue rejects values that are not of the registered type, so this cast gets
            // either a TaskResizeTracker or, when unset, null.
            get { return (TaskResizeTracker)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}

/*
 * A WPF user control that loads its paired XAML layout and exposes one bindable dependency
 * property, Model, holding a ShiftAndConnectionTracker.
 */
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.View;

namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Interaction logic for WorkConnectingPopup.xaml
    /// </summary>
    public partial class WorkConnectingPopup : UserControl
    {
        public WorkConnectingPopup()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model",
          typeof(ShiftAndConnectionTracker), typeof(WorkConnectingPopup));

        /// <summary>
        /// Only forwards to GetValue and SetValue, since XAML bindings skip this wrapper and set
        /// ModelProperty directly.
        /// </summary>
        public ShiftAndConnectionTracker Model
        {
            get { return (ShiftAndConnectionTracker)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}

/*
 * Shows a popup for moving a work item, with its content bound through the Model dependency
 * property to a ShiftAndConnectionTracker.
 */
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.View;

namespace Elvedex.SYRELIN.Application.Controls {
    /// <summary>
    ///     Логика взаимодействия для WorkMovingPopup.xaml
    /// </summary>
    public partial class WorkMovingPopup : UserControl {
        public WorkMovingPopup() {
            InitializeComponent();
        }

        /// <summary>
        /// Model is a dependency property so XAML can bind it; it holds null until a value is set.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(ShiftAndConnectionTracker), typeof(WorkMovingPopup),
                new PropertyMetadata(default(ShiftAndConnectionTracker)));

        public ShiftAndConnectionTracker Model {
            get { return (ShiftAndConnectionTracker) GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}

/*
 * Tooltip for a work item, with its content bound through the Model dependency property to a
 * WorkViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.Controls {
    /// <summary>
    ///     Логика взаимодействия для WorkToolTip.xaml
    /// </summary>
    public partial class WorkToolTip : UserControl {
        public WorkToolTip() {
            InitializeComponent();
        }

        /// <summary>
        /// Model is a dependency property so the tooltip's XAML can bind it; it stays null until
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(WorkViewModel), typeof(WorkToolTip),
                new PropertyMetadata(default(WorkViewModel)));

        public WorkViewModel Model {
            get { return (WorkViewModel) GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}

/*
 * A WPF user control that loads its paired XAML layout and exposes one bindable dependency
 * property, Model, holding an IActivityDependency.
 */
using System.Windows;
using System.Windows.Controls;
using MelleRa.Windows.Controls.Gantt.Model;

namespace Elvedex.SYRELIN.Application.Controls
{
    /// <summary>
    /// Interaction logic for DependencyToolTip.xaml
    /// </summary>
    public partial class DependencyToolTip : UserControl
    {
        public DependencyToolTip()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Registered with no metadata, so Model defaults to null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model",
          typeof(IActivityDependency), typeof(DependencyToolTip));

        public IActivityDependency Model
        {
            get { return (IActivityDependency)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }
    }
}

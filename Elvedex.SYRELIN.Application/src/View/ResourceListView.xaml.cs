/*
 * Code-behind for a page whose data grid calls Helper.AutoEdit whenever the current cell changes.
 */
using System;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application.Helpers;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Логика взаимодействия для ResourceListView.xaml
    /// </summary>
    public partial class ResourceListView : Page
    {
        public ResourceListView()
        {
            InitializeComponent();
            // This is subscribed after InitializeComponent because dataGrid exists only once the
            // XAML is loaded.
            this.dataGrid.CurrentCellChanged += Helper.AutoEdit;
            
        }

        private void dataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
        }
    }
}

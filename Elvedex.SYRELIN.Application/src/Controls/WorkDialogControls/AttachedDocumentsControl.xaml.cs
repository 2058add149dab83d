/*
 * Code-behind for the attached-documents control: LoodsmanAttachButton is hidden at construction,
 * and adding a document sets PilotAttachButton's IsOpen to false, closing it.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.Application.Controls.WorkDialogControls
{
    /// <summary>
    /// Логика взаимодействия для AttachedDocumentsControl.xaml
    /// </summary>
    public partial class AttachedDocumentsControl : UserControl
    {
        public AttachedDocumentsControl()
        {
            InitializeComponent();

            LoodsmanAttachButton.Visibility = Visibility.Collapsed;
        }

        private void AddDocumentClick(object sender, RadRoutedEventArgs e)
        {
            this.PilotAttachButton.IsOpen = false;
        }
    }
}

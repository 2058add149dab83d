#region

using System.Windows.Controls;

#endregion

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    ///     Interaction logic for MenuCommandsView.xaml
    /// </summary>
    public partial class MenuCommandsView : ContentControl
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the MenuCommandsView class. 
        /// </summary>
        public MenuCommandsView()
        {
            // Loads the XAML; must run before any named part of the view is used.
            this.InitializeComponent();
        }

        #endregion
    }
}

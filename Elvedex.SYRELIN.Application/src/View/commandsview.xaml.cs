namespace Elvedex.SYRELIN.Application.View
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CommandsView.xaml
    /// </summary>
    public partial class CommandsView : ContentControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CommandsView"/> class.
        /// </summary>
        public CommandsView()
        {
            // Builds the empty content control declared in the markup; it has no child elements of
            // its own to create.
            this.InitializeComponent();
        }
    }
}

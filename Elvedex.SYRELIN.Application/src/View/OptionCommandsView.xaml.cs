using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Дополнительные команды (фильтры) показанной страницы; DataContext — модель страницы.
    /// </summary>
    public partial class OptionCommandsView : ContentControl
    {
        public OptionCommandsView()
        {
            InitializeComponent();
        }
    }
}

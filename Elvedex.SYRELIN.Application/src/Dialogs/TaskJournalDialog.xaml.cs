/*
 * Shows a task journal bound to the given view model. Telerik's application-wide theme and
 * localization manager are set before InitializeComponent, then the shared Windows 8 palette is
 * recolored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Telerik.Windows.Controls;
using Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels;
using WinContainer = System.Windows.Controls.Grid;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    public partial class TaskJournalDialog
    {
        public TaskJournalDialog(TaskJournalDialogViewModel viewModel)
        {
            StyleManager.ApplicationTheme = new Windows8Theme();
            LocalizationManager.Manager = new CustomLocalizationManager();
            InitializeComponent();
            DataContext = viewModel;
            InitializeTelerikSettings();
        }

        public void InitializeTelerikSettings()
        {
            // MainColor must resolve to a Color in the window's resources. The palette is shared,
            // so this recolors every control that uses the Windows 8 theme.
            var color = (Color)Resources["MainColor"];

            Windows8Palette.Palette.StrongColor = color;
            Windows8Palette.Palette.AccentColor = (Color)ColorConverter.ConvertFromString("#C9CACA");
        }
    }
}

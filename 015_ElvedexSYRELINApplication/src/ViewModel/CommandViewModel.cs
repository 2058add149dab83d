using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Команда ленты или меню: сама команда, подпись, имя значка, подсказка, сочетание клавиш и
    /// вложенные команды.
    /// </summary>
    public class CommandViewModel
    {
        public CommandViewModel(ICommand command, string displayName, string iconPath = null, string toolTip = null, string shortCut = null)
        {
            Command = command;
            DisplayName = displayName;
            ImagePath = iconPath;
            ToolTip = toolTip ?? displayName;
            ShortCut = shortCut;
            SubCommands = new ObservableCollection<CommandViewModel>();
        }

        public ICommand Command { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Имя значка команды.
        /// </summary>
        public string ImagePath { get; }

        public string ToolTip { get; }

        public string ShortCut { get; }

        public ObservableCollection<CommandViewModel> SubCommands { get; }
    }
}

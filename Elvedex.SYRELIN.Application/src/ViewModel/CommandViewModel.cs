using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Команда ленты или меню: сама команда, подпись, имя значка, подсказка, сочетание клавиш и
    /// вложенные команды. Подпись и значок могут меняться (например, при переключении типа работы).
    /// </summary>
    public class CommandViewModel : BaseViewModel
    {
        private string _displayName;
        private string _imagePath;

        public CommandViewModel(ICommand command, string displayName, string iconPath = null, string toolTip = null, string shortCut = null)
        {
            Command = command;
            _displayName = displayName;
            _imagePath = iconPath;
            ToolTip = toolTip ?? displayName;
            ShortCut = shortCut;
            SubCommands = new ObservableCollection<CommandViewModel>();
        }

        public ICommand Command { get; }

        public string DisplayName => _displayName;

        /// <summary>
        /// Имя значка команды.
        /// </summary>
        public string ImagePath
        {
            get { return _imagePath; }
            set
            {
                _imagePath = value;
                OnPropertyChanged();
            }
        }

        public string ToolTip { get; }

        public string ShortCut { get; }

        /// <summary>
        /// Кнопка команды показывается как переключатель.
        /// </summary>
        public bool IsCheckable { get; set; }

        public ObservableCollection<CommandViewModel> SubCommands { get; }

        public void SetDisplayName(string displayName)
        {
            _displayName = displayName;
            OnPropertyChanged(nameof(DisplayName));
        }
    }
}

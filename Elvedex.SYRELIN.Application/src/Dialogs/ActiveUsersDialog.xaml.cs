using LocalizationResources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Пользователи, которые сейчас работают с планом; администратор может очистить список.
    /// </summary>
    public partial class ActiveUsersDialog
    {
        public ActiveUsersDialog()
        {
            InitializeComponent();
            Title = LocalizationResources.CurrentUsersHeader;
        }
    }
}

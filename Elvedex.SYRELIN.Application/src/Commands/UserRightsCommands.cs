using System.Windows.Input;

namespace Elvedex.SYRELIN.Application.Commands
{
    /// <summary>
    /// Команды панели прав доступа (UserRightsEditControl): изменить права, взять права проекта,
    /// изменить выбранные права и удалить выбранные.
    /// </summary>
    public static class UserRightsCommands
    {
        public static readonly RoutedUICommand EditUserRights = new RoutedUICommand("EditUserRights", nameof(EditUserRights), typeof(UserRightsCommands));

        public static readonly RoutedUICommand ImportUserRights = new RoutedUICommand("ImportUserRights", nameof(ImportUserRights), typeof(UserRightsCommands));

        public static readonly RoutedUICommand SelectUserRights = new RoutedUICommand("SelectUserRights", nameof(SelectUserRights), typeof(UserRightsCommands));

        public static readonly RoutedUICommand RemoveUserRight = new RoutedUICommand("RemoveUserRight", nameof(RemoveUserRight), typeof(UserRightsCommands));
    }
}

using System;
using System.Windows;
using System.Windows.Input;
using Elvedex.Common.ErrorHandling;

namespace Elvedex.Common.WpfTools;

/// <summary>
/// Команды диалога
/// </summary>
public static class DialogCommands
{
    /// <summary>
    /// Кнопка ОК диалога
    /// </summary>
    public static readonly RoutedUICommand ButtonApplyCommand = new ();

    /// <summary>
    /// Кнопка отмена диалога
    /// </summary>
    public static readonly RoutedUICommand CancelCommand = new ();

    /// <summary>
    /// Binds both commands for every window, so a dialog's buttons that name them work
    /// </summary>
    static DialogCommands()
    {
        CommandManager.RegisterClassCommandBinding(typeof(Window),
            new CommandBinding(ButtonApplyCommand, ButtonApplyCommand_Executed, ButtonApplayCommand_CanExecute));
        CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(CancelCommand, CancelCommand_Executed));
    }

    /// <summary>
    /// Закрытие диалога
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private static void CancelCommand_Executed(object sender,
        ExecutedRoutedEventArgs e)
    {
        var window = (Window)sender;
        //парная команда закрытия параметров совместно с программой
        var app = Application.Current;
        if (app?.MainWindow is { } mainWindow && mainWindow == window) return;
        window.DialogResult = false;
        window.Close();
    }

    /// <summary>
    /// Делегат доступа к кнопке применить
    /// </summary>
    public static CanExecuteRoutedEventHandler ButtonApply_CanExecuteDelegate => ButtonApplayCommand_CanExecute;

    /// <summary>
    /// Доступна ли команда применить
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private static void ButtonApplayCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
        try
        {
            // A null sender makes IsValid throw, which disables the command and is logged.
            e.CanExecute = (sender as DependencyObject).IsValid();
        }
        catch (Exception exception)
        {
            e.CanExecute = false;
            Logger.Write(exception);
        }
    }

    /// <summary>
    /// Выполнение команды применить
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private static void ButtonApplyCommand_Executed(object sender,
        ExecutedRoutedEventArgs e)
    {
        try
        {
            if (sender is Window window)
            {
                // Setting DialogResult closes a modal window, which runs its Closing handler and
                // may be cancelled there.
                window.DialogResult = true;
            }
            else
            {
                throw new Exception("Команда закрытия диалога может быть выполнена только для объекта Window");
            }
        }
        catch (Exception ex)
        {
            Dialog.ShowMessage(ex);
        }
    }
}

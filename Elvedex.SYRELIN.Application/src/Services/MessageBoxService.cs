/*
 * Implements IMessageBoxService over the WPF MessageBox: warnings show a single OK button with an
 * exclamation icon, and questions return the user's Yes or No choice.
 */
using System.Windows;
using Elvedex.SYRELIN.CommonInterfaces;

namespace Elvedex.SYRELIN.Application.Services
{
    public class MessageBoxService : IMessageBoxService
    {
        public void ShowWarning(string title, string message)
        {
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
        public MessageBoxResult ShowQuestion(string title, string question)
        {
            return MessageBox.Show(question, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
    }
}

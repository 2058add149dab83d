/*
 * Abstracts message boxes so callers can show warnings and ask questions, getting the answer back
 * as a WPF MessageBoxResult.
 */
using System.Windows;

namespace Elvedex.SYRELIN.CommonInterfaces
{
	public interface IMessageBoxService
	{
		void ShowWarning(string title, string message);
		MessageBoxResult ShowQuestion(string title, string question);
	}
}

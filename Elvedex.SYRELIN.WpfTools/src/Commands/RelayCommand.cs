using System;
using System.Diagnostics;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;


namespace Elvedex.SYRELIN.WpfTools.Commands
{
	/// <summary>
	/// Command with System.Windows.Input.ICommand support
	/// </summary>
	public class RelayCommand : System.Windows.Input.ICommand, IDisposable
	{
		internal RelayCommand(Action<object> execute)
			: this(execute, null)
		{
		}
		internal RelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			if (execute == null)
			{
				throw new ArgumentNullException(nameof(execute));
			}

			_execute = execute;
			_canExecute = canExecute;
		}
		/// <summary>
		/// Lets RaiseCanExecuteChanged notify only this command's subscribers, instead of a global
		/// requery.
		/// </summary>
		private event EventHandler InternalCanExecuteChanged;

		public event EventHandler CanExecuteChanged
		{
			add
			{
				// Without a predicate, handlers are not stored. Storing them in
				// _requerySuggestedLocal keeps them alive, because CommandManager holds them
				// weakly.
				if (_canExecute == null) return;

				EventHandler expectedHandler;
				var handler = _requerySuggestedLocal;
				do
				{
					expectedHandler = handler;
					handler = System.Threading.Interlocked.CompareExchange(ref _requerySuggestedLocal,
						(EventHandler)Delegate.Combine(expectedHandler, value), expectedHandler);
				} while (handler != expectedHandler);
				System.Windows.Input.CommandManager.RequerySuggested += value;
				InternalCanExecuteChanged += value;
			}
			remove
			{
				EventHandler expectedHandler;
				var handler = _requerySuggestedLocal;
				do
				{
					expectedHandler = handler;
					handler = System.Threading.Interlocked.CompareExchange(ref _requerySuggestedLocal,
						(EventHandler)Delegate.Remove(expectedHandler, value), expectedHandler);
				} while (handler != expectedHandler);
				System.Windows.Input.CommandManager.RequerySuggested -= value;
				InternalCanExecuteChanged -= value;
			}
		}

		/// <summary>
		/// Handles checking the can execute state of the command
		/// </summary>
		/// <param name="parameter">parameter to use in determining if command cane be executed</param>
		/// <returns>true if command can be executed.</returns>
		[DebuggerStepThrough]
		public bool CanExecute(object parameter)
		{
			if (_canExecute == null) return true;
			try
			{
				var val = _canExecute(parameter);
				return val;
			}
			catch (Exception ex)
			{
				// The log names the predicate's method and its declaring type, and the type may be
				// null for dynamic methods.
				var info = _canExecute.Method;
				var className = info.DeclaringType?.FullName;
				FileLogger.Log($"Ошибка CanExecute в методе {info.Name} класса {className}: {ex}");
				return false;
			}
		}

		/// <summary>
		/// Executes the relay command with the received parameter
		/// </summary>
		/// <param name="parameter">parameter to use in executing command</param>
		public void Execute(object parameter)
		{
			try
			{
				// Exceptions go to ErrorHandler and are not rethrown. After Dispose, _execute is
				// null, so a call throws NullReferenceException, which also ends up here.
				_execute(parameter);
			}
			catch (Exception ex)
			{
				ErrorHandler.HandleError(ex);
			}
		}

		/// <summary>
		/// if command is modified ICommand must raise event.
		/// This method can be called by the user to force the event to be raised
		/// perhaps as a result of internal logic.
		/// </summary>
		public void RaiseCanExecuteChanged()
		{
			// Without a predicate no handler was ever added, so there is nothing to raise.
			if (_canExecute != null)
			{
				InternalCanExecuteChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Once the predicate is cleared, CanExecute returns true.
		/// </summary>
		public void Dispose()
		{
			_canExecute = null;
			_execute = null;
		}
		private Predicate<object> _canExecute;
		private Action<object> _execute;

		private EventHandler _requerySuggestedLocal;
	}
}

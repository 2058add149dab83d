/*
 * Wraps an asynchronous delegate as a WPF ICommand that refuses to start again while a run is
 * pending. ExecuteAsync records the running task in _executingTask and clears it when the task
 * ends. CanExecute reads that field first, and Dispose checks it before dropping the delegates.
 * Failures in the predicate and in Execute are logged under the class and command names given at
 * construction.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Elvedex.Common.Annotations;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;


namespace Elvedex.SYRELIN.WpfTools.Commands
{
	public class AsyncRelayCommand : ICommand, IDisposable
	{
		internal AsyncRelayCommand([NotNull] Func<object, Task> execute, string className, string commandName, bool isDisposingCommand = false)
			: this(execute, null, className, commandName, isDisposingCommand)
		{
		}

		internal AsyncRelayCommand(
			[NotNull] Func<object, Task> execute,
			[CanBeNull] Func<object, bool> canExecute,
			string className,
			string commandName,
			bool isDisposingCommand = false)
		{
			CommandName = commandName;
			ClassName = className;
			IsDisposingCommand = isDisposingCommand;
			_execute = execute ?? throw new ArgumentNullException(nameof(execute));
			if (canExecute == null) return;

			_canExecute = canExecute;
		}
		private string CommandName { get; }
		private string ClassName { get; }
		/// <summary>
		/// Never null: when idle it returns an already completed task, so callers can await or
		/// inspect it at any time.
		/// </summary>
		[CanBeNull]
		[PublicAPI]
		public Task ExecutingTask => _executingTask ?? Task.FromResult(true);
		#region Реализация ICommand

		public event EventHandler CanExecuteChanged
		{
			add
			{
				if (_canExecute == null) return;

				EventHandler expectedHandler;
				// Adds the handler to _requerySuggestedLocal with a lock-free compare-exchange
				// retry loop. The field keeps a strong reference, because
				// CommandManager.RequerySuggested holds its handlers weakly.
				var handler = _requerySuggestedLocal;
				do
				{
					expectedHandler = handler;
					handler = System.Threading.Interlocked.CompareExchange(ref _requerySuggestedLocal, (EventHandler)Delegate.Combine(expectedHandler, value), expectedHandler);
				}
				while (handler != expectedHandler);
				CommandManager.RequerySuggested += value;
			}
			remove
			{
				if (_canExecute == null) return;

				EventHandler expectedHandler;
				var handler = _requerySuggestedLocal;
				do
				{
					expectedHandler = handler;
					handler = System.Threading.Interlocked.CompareExchange(ref _requerySuggestedLocal, (EventHandler)Delegate.Remove(expectedHandler, value), expectedHandler);
				}
				while (handler != expectedHandler);
				CommandManager.RequerySuggested -= value;
			}
		}
		public void RaiseCanExecuteChanged()
		{
			// Makes CommandManager raise RequerySuggested, which reaches every handler subscribed
			// through CanExecuteChanged.
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		///  Проверка доступности выполнения команды
		/// </summary>
		/// <param name="parameter">Параметр, передаваемый команде. Если команда не требует передачи данных,
		/// этот объект может содержать null.</param>
		[PublicAPI]
		public bool CanExecute(object parameter)
		{
			// A pending run blocks a second start, whatever the predicate says.
			if (_executingTask != null) return false;

			if (_canExecute == null) return true;

			try
			{
				var val = _canExecute(parameter);
				return val;
			}
			catch (Exception ex)
			{
				// A throwing predicate is logged and treated as false, so the control is disabled.
				FileLogger.Log($"Ошибка CanExecute в методе {CommandName} класса {ClassName}: {ex}");
				return false;
			}
		}

		/// <summary>
		/// Выполнение команды
		/// </summary>
		/// <param name="parameter">Параметр, передаваемый команде. Если команда не требует передачи данных,
		/// этот объект может содержать null.</param>
		[PublicAPI]
		public virtual async void Execute(object parameter)
		{
			try
			{
				// Availability is rechecked here because Execute can be called directly, not only
				// by a control.
				if (!CanExecute(parameter)) return;

				await ExecuteAsync(parameter);
			}
			catch (Exception exVm)
			{
				ErrorHandler.HandleError(exVm);
				FileLogger.Log($"Ошибка Execute в методе {CommandName} класса {ClassName}: {exVm}");
			}
		}

		/// <summary>
		///  Асинхронное выполнение команды
		/// </summary>
		/// <param name="parameter">Параметр, передаваемый команде. Если команда не требует передачи данных,
		/// этот объект может содержать null.</param>
		[PublicAPI]
		public async Task ExecuteAsync(object parameter)
		{
			// ExecuteAsync does not check CanExecute itself and lets exceptions reach its caller.
			// The finally block clears _executingTask even when the task faults or is cancelled.
			var execTask = _execute(parameter);
			_executingTask = execTask;
			try
			{
				await execTask;
			}
			finally
			{
				_executingTask = null;
			}
		}

		#endregion

		#region Реализация IDisposable

		/// <summary>
		///  В процессе освобождения команды, эта команда освобождена быть не может (например у нее свойство вызвано событием)
		/// </summary>
		public bool IsDisposingCommand { get; }
		public void Dispose()
		{
			// Commands flagged IsDisposingCommand skip the check; others throw if a run is still
			// pending.
			if (!IsDisposingCommand)
			{
				CheckTaskCompleteness();
			}
			// Swaps in EmptyHelper.FuncTask and drops the predicate, so after disposal CanExecute
			// returns true whenever idle.
			_execute = EmptyHelper.FuncTask;
			_canExecute = null;
		}

		private void CheckTaskCompleteness()
		{
			if (_executingTask == null) return;

			throw new Exception("Internal error. Asynchronous command executing during disposing command.\nClass name: " + ClassName + "\nCommand name: " + CommandName + "\n");
		}

		#endregion

		#region Закрытые поля
		[NotNull]
		private Func<object, Task> _execute;
		[CanBeNull]
		private Func<object, bool> _canExecute;

		private EventHandler _requerySuggestedLocal;

		[CanBeNull]
		private Task _executingTask;
		#endregion
	}
}

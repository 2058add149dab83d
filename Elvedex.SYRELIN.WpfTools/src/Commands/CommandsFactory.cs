/*
 * Creates RelayCommand and AsyncRelayCommand instances and keeps each one in a list, so a view
 * model can dispose them all at once with DisposeCommands. Overloads that take parameterless
 * delegates wrap them in lambdas that ignore the command parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.Common.Annotations;


namespace Elvedex.SYRELIN.WpfTools.Commands
{
	public class CommandsFactory
	{
		public AsyncRelayCommand CreateAsyncRelayCommand(Func<object, Task> execute, string className, string commandName, bool isDisposingCommand = false)
		{
			var command = new AsyncRelayCommand(execute, className, commandName, isDisposingCommand);
			_disposableCommands.Add(command);
			return command;
		}
		public AsyncRelayCommand CreateAsyncRelayCommand(
			Func<object, Task> execute,
			Func<object, bool> canExecute,
			string className,
			string commandName,
			bool isDisposingCommand = false)
		{
			var command = new AsyncRelayCommand(execute, canExecute, className, commandName, isDisposingCommand);
			_disposableCommands.Add(command);
			return command;
		}
		public AsyncRelayCommand CreateAsyncRelayCommand(Func<Task> execute, string className, string commandName, bool isDisposingCommand = false)
		{
			var command = new AsyncRelayCommand(param => execute(), className, commandName, isDisposingCommand);
			_disposableCommands.Add(command);
			return command;
		}
		public AsyncRelayCommand CreateAsyncRelayCommand(
			Func<Task> execute,
			Func<bool> canExecute,
			string className,
			string commandName,
			bool isDisposingCommand = false)
		{
			var command = new AsyncRelayCommand(param => execute(), param => canExecute(), className, commandName, isDisposingCommand);
			_disposableCommands.Add(command);
			return command;
		}

		public RelayCommand CreateRelayCommand(Action<object> execute)
		{
			var command = new RelayCommand(execute);
			_disposableCommands.Add(command);
			return command;
		}
		public RelayCommand CreateRelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			var command = new RelayCommand(execute, canExecute);
			_disposableCommands.Add(command);
			return command;
		}
		public RelayCommand CreateRelayCommand(Action execute)
		{
			var command = new RelayCommand(_ => execute());
			_disposableCommands.Add(command);
			return command;
		}
		public RelayCommand CreateRelayCommand(Action execute, Func<bool> canExecute)
		{
			var command = new RelayCommand(_ => execute(), _ => canExecute());
			_disposableCommands.Add(command);
			return command;
		}

		/// <summary>
		/// Walks the list backwards and disposes each command, except an async one flagged
		/// IsDisposingCommand whose ExecutingTask reports Running. An idle async command reports
		/// the completed Task.FromResult task and is disposed. The list is then cleared, so skipped
		/// commands are no longer tracked. If a Dispose call throws, as AsyncRelayCommand does for
		/// a non-disposing command with a pending run, the exception leaves the loop and the list
		/// is not cleared.
		/// </summary>
		public void DisposeCommands()
		{
			for (int i = _disposableCommands.Count - 1; i >= 0; i--)
			{
				var disposableCommand = _disposableCommands[i];
				var asyncCommand = disposableCommand as AsyncRelayCommand;
				if (asyncCommand == null
					|| !asyncCommand.IsDisposingCommand
					|| asyncCommand.ExecutingTask.Status != TaskStatus.Running)
				{
					disposableCommand.Dispose();
				}
			}
			_disposableCommands.Clear();
		}

		#region Закрытые поля

		/// <summary>
		/// Holds commands as IDisposable in creation order; every Create method adds to it and only
		/// DisposeCommands empties it.
		/// </summary>
		[NotNull]
		private readonly List<IDisposable> _disposableCommands = new List<IDisposable>();

		#endregion
	}
}

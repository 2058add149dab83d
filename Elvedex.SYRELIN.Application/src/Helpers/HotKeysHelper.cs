/*
 * Routes the standard WPF application commands (help, clipboard, undo, print and others) from any
 * focused control to the commands of the nearest plan view. RegisterAllHotKeys binds every entry
 * of the map at class level on Control. Each invocation goes to ApplicationCommand with its
 * HotKey. That method handles Help directly and lets ExtendedComboBox handle copy and paste. It
 * leaves text inputs alone. Otherwise it looks for a PlansListView, then a PlanView, and the
 * matching ExecuteViewHotKeys runs the view model's command if CanExecute allows it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Elvedex.SYRELIN.Application.View;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Controls.Controls;
using Elvedex.SYRELIN.WpfTools.Extensions;
using Telerik.Windows.Controls;


namespace Elvedex.SYRELIN.Application.Helpers
{
	public static class HotKeysHelper
	{
		#region [—] ENUMS (HOT KEY) [—]

		private enum HotKey
		{
			Help,
			SelectAll,
			New,
			Save,
			Open,
			Properties,
			Copy,
			Cut,
			Paste,
			Delete,
			Undo,
			Redo,
			Print
		}

		#endregion [—] ENUMS (HOT KEY) [—]

		#region [—] FIELDS (static) [—]

		/// <summary>
		/// One entry per HotKey value; a key missing here never gets a binding, and a new enum
		/// value also needs a case in both ExecuteViewHotKeys switches or they throw.
		/// </summary>
		private static readonly Dictionary<HotKey, RoutedUICommand> _accordanceDictionary = new Dictionary<HotKey, RoutedUICommand>
		{
			{HotKey.Help, ApplicationCommands.Help},
			{HotKey.SelectAll, ApplicationCommands.SelectAll},
			{HotKey.New, ApplicationCommands.New},
			{HotKey.Save, ApplicationCommands.Save},
			{HotKey.Open, ApplicationCommands.Open},
			{HotKey.Properties, ApplicationCommands.Properties},
			{HotKey.Copy, ApplicationCommands.Copy},
			{HotKey.Cut, ApplicationCommands.Cut},
			{HotKey.Paste, ApplicationCommands.Paste},
			{HotKey.Delete, ApplicationCommands.Delete},
			{HotKey.Undo, ApplicationCommands.Undo},
			{HotKey.Redo, ApplicationCommands.Redo},
			{HotKey.Print, ApplicationCommands.Print}
		};

		#endregion [—] FIELDS (static) [—]

		#region [—] METHODS (public static) [—]

		#region [.] RegisterAllHotKeys() [.]

		public static void RegisterAllHotKeys()
		{
			var controlType = typeof(Control);
			foreach (var pair in _accordanceDictionary)
			{
				// A class binding on Control applies to every control instance, so the handler
				// runs wherever focus sits. Each lambda captures its own pair, which gives every
				// binding its own key.
				CommandManager.RegisterClassCommandBinding(controlType,
					new CommandBinding(pair.Value,
						(sender, args) =>
						ApplicationCommand(sender, args, pair.Key)));
			}
		}

		#endregion [.] RegisterAllHotKeys() [.]

		#endregion [—] METHODS (public static) [—]

		#region [—] METHODS (private static) [—]

		#region [.] ApplicationCommand() [.]

		private static void ApplicationCommand(object sender, ExecutedRoutedEventArgs args, HotKey key)
		{
			// Help is answered before any lookup, which is why the PlanView switch never receives
			// it even though it has no Help case.
			if (key == HotKey.Help)
			{
				AboutHelper.ShowHelp();
				return;
			}
			var control = sender as DependencyObject;
			if (control == null) return;
			
			// The combo box is either the sender itself or one of its visual ancestors.
			var helpProcessor = control as ExtendedComboBox ?? DependencyObjectExtension.FindVisualParent<ExtendedComboBox>(control);
			if (helpProcessor != null)
			{
				// Copy and paste stop at the combo box; other keys continue on to a view.
				ExecuteExtendedComboBoxHotKeys(helpProcessor, key);
				if (key == HotKey.Copy || key == HotKey.Paste) return;
			}

			// Text boxes and masked inputs keep their own editing behaviour: once the combo box
			// step is done, the command goes no further.
			if (control is TextBoxBase || control is RadMaskedInputBase) return;

			// The window is searched first among ancestors, then among descendants, so a sender
			// that contains a RadWindow is also covered.
			var window = DependencyObjectExtension.FindVisualParent<RadWindow>(control) ?? DependencyObjectExtension.FindVisualChild<RadWindow>(control);
			var planView = window != null ? Helper.FindVisualChild<PlanView>(window) : null;

			var planListView = window != null ? Helper.FindVisualChild<PlansListView>(window) : null;
			// Lookup order for the list is: inside the window, then inside an ancestor
			// MainControl, then inside a descendant MainControl. A list found anywhere wins over a
			// PlanView, and the method returns after it.
			if (planListView == null)
			{
				var mainControl = DependencyObjectExtension.FindVisualParent<MainControl>(control);
				planListView = mainControl != null ? Helper.FindVisualChild<PlansListView>(mainControl) : null;
			}
			if (planListView == null)
			{
				var mainControl = DependencyObjectExtension.FindVisualChild<MainControl>(control);
				planListView = mainControl != null ? Helper.FindVisualChild<PlansListView>(mainControl) : null;
			}
			if (planListView != null)
			{
				ExecuteViewHotKeys(planListView, key);
				return;
			}

			if (planView == null)
			{
				var mainControl = DependencyObjectExtension.FindVisualParent<MainControl>(control);
				planView = mainControl != null ? Helper.FindVisualChild<PlanView>(mainControl) : null;
			}
			if (planView == null)
			{
				var mainControl = DependencyObjectExtension.FindVisualChild<MainControl>(control);
				planView = mainControl != null ? Helper.FindVisualChild<PlanView>(mainControl) : null;
			}

			if (planView != null)
			{
				ExecuteViewHotKeys(planView, key);
			}
		}

		#endregion [.] ApplicationCommand() [.]

		#region [.] ExecuteViewHotKeys(PlansListView) [.]

		/// <summary>
		/// Only New, Open, Properties and Delete do anything on the list; the other known keys
		/// return silently, and an undefined value throws.
		/// </summary>
		private static void ExecuteViewHotKeys(PlansListView planListView, HotKey key)
		{
			var viewModel = planListView.GetViewModel() as PlanListViewModel;
			if (viewModel == null) return;
			System.Windows.Input.ICommand command = null;
			switch (key)
			{
				case HotKey.New:
					command = viewModel.AddProjectCommand.Command;
					break;
				case HotKey.Open:
					command = viewModel.OpenCommand.Command;
					break;
				case HotKey.Properties:
					command = viewModel.SettingsCommand.Command;
					break;
				case HotKey.Delete:
					command = viewModel.DeleteProjectCommand.Command;
					break;
				case HotKey.Help:
				case HotKey.SelectAll:
				case HotKey.Save:
				case HotKey.Copy:
				case HotKey.Cut:
				case HotKey.Paste:
				case HotKey.Undo:
				case HotKey.Redo:
				case HotKey.Print:
					return;
				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, null);
			}
			// A null command or a false CanExecute(null) skips the call. Dispatcher.Invoke runs
			// Execute synchronously on the view's dispatcher thread.
			if (command?.CanExecute(null) ?? false)
			{
				planListView.Dispatcher.Invoke(() => command.Execute(null));
			}
		}

		#endregion [.] ExecuteViewHotKeys(PlansListView) [.]

		#region [.] ExecuteViewHotKeys(PlanView) [.]

		private static void ExecuteViewHotKeys(PlanView planView, HotKey key)
		{
			var viewModel = planView.GetViewModel() as PlanViewModel;
			if (viewModel == null) return;
			System.Windows.Input.ICommand command;
			switch (key)
			{
				case HotKey.SelectAll:
					command = viewModel.SelectAllCommand.Command;
					break;
				case HotKey.New:
					command = viewModel.AddCommand.Command;
					break;
				case HotKey.Save:
					command = viewModel.SaveCommand.Command;
					break;
				case HotKey.Open:
					command = viewModel.EditCommand.Command;
					break;
				// Open and Properties both run EditCommand.
				case HotKey.Properties:
					command = viewModel.EditCommand.Command;
					break;
				case HotKey.Copy:
					command = viewModel.CopyCommand.Command;
					break;
				case HotKey.Cut:
					command = viewModel.CutCommand.Command;
					break;
				case HotKey.Paste:
					command = viewModel.PasteCommand.Command;
					break;
				case HotKey.Delete:
					command = viewModel.DeleteCommand.Command;
					break;
				case HotKey.Undo:
					command = viewModel.UndoCommand.Command;
					break;
				case HotKey.Redo:
					command = viewModel.RedoCommand.Command;
					break;
				case HotKey.Print:
					command = viewModel.PrintCommand.Command;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(key), key, null);
			}
			if (command?.CanExecute(null) ?? false)
			{
				planView.Dispatcher.Invoke(() => command.Execute(null));
			}
		}

		#endregion [.] ExecuteViewHotKeys(PlanView) [.]

		#region [.] ExecuteExtendedComboBoxHotKeys(ExtendedComboBox) [.]

		/// <summary>
		/// Only Copy and Paste act on the combo box; every other key does nothing here and is
		/// handled by the caller's later steps.
		/// </summary>
		private static void ExecuteExtendedComboBoxHotKeys(ExtendedComboBox combobox, HotKey key)
		{
			switch (key)
			{
				case HotKey.Copy:
					combobox?.CopySelectedResource();
					break;
				case HotKey.Paste:
					combobox?.PasteSelectedResource();
					break;
			}
		}

		#endregion [.] ExecuteExtendedComboBoxHotKeys(ExtendedComboBox) [.]

		#endregion [—] METHODS (private static) [—]
	}
}

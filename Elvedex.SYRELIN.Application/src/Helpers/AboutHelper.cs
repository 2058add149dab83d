/*
 * Adds Help and About items to a window's native system menu, answers clicks on them, and exposes
 * lazily created commands and an F1 key binding that open the same help and about dialog.
 * Launcher_Loaded or Configurator_Loaded runs as a Loaded handler: it resolves the hosting Window,
 * inserts the menu items through user32 and hooks the window's message procedure. WndProc then
 * turns the matching system commands into ShowHelp or the about dialog. All state is static and
 * shared, so the about dialog is owned by whichever window last ran one of the Loaded handlers.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Elvedex.SYRELIN.WpfTools.Commands;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.Application.Helpers
{
	public static class AboutHelper
	{
		#region [—] USINGS (IMPORTS) (private static extern) [—]

		/// <summary>
		/// With bRevert false this returns the handle of the window's current system menu, which
		/// the Loaded handlers then extend in place.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern bool InsertMenu(IntPtr hMenu, int wPosition, int wFlags, int wIDNewItem, string lpNewItem);

		public const int WM_SYSCOMMAND = 0x112;
		public const int MF_SEPARATOR = 0x800;
		public const int MF_BYPOSITION = 0x400;
		public const int MF_STRING = 0x0;
		/// <summary>
		/// Both ids are passed as wIDNewItem to InsertMenu and compared with wParam in WndProc, so
		/// the two places must use the same values.
		/// </summary>
		public const int HELPSYS_MENU_ID = 0x3E8;
		public const int ABOUTSYS_MENU_ID = 0x3E9;

		#endregion [—] USINGS (IMPORTS) (private static extern) [—]

		#region [—] FIELDS (private static readonly, private const, private static) [—]

		private static readonly CommandsFactory _commandsFactory = new CommandsFactory();
		private static ICommand _aboutCommand;
		/// <summary>
		/// Written by both Loaded handlers and read when the about dialog opens; each later Loaded
		/// call replaces the previous owner.
		/// </summary>
		private static Window _ownerWindow;
		private static KeyBinding _helpKeyBinding;
		private static ICommand _helpCommand;

		#endregion [—] FIELDS (private static readonly, private const, private static) [—]

		#region [—] METHODS (public static) [—]

		#region [.] AboutCommand [.]

		/// <summary>
		/// Built on first access and then reused; CanExecute always returns true.
		/// </summary>
		public static ICommand AboutCommand => _aboutCommand ?? (_aboutCommand = _commandsFactory.CreateRelayCommand(
			param =>
			{
				ShowAbout();
			},
			p => true));

		#endregion [.] AboutCommand [.]

		#region [.] Handle() [.]

		public static IntPtr Handle(Window window)
		{
			// This is IntPtr.Zero until the native window exists, which is why the Loaded handlers
			// check it before touching the menu.
			return new WindowInteropHelper(window).Handle;
		}

		#endregion [.] Handle() [.]

		#region [.] Launcher_Loaded() [.]

		/// <summary>
		/// The sender may be a Window or a RadWindow; for a RadWindow the hosting Window is found
		/// with Window.GetWindow, and any other sender makes the method return without changes.
		/// </summary>
		public static void Launcher_Loaded(object sender, RoutedEventArgs e)
		{
			_ownerWindow = sender as Window;

			if (_ownerWindow == null)
			{
				var window = sender as RadWindow;
				if (window == null) return;

				_ownerWindow = Window.GetWindow(window);
				if (_ownerWindow == null) return;
			}

			var handle = Handle(_ownerWindow);

			if (handle == IntPtr.Zero)
			{
				return;
			}

			var systemMenuHandle = GetSystemMenu(handle, false);

			// Items go in by position: a separator at 5, Help at 6 and About at 7. The
			// tab-separated "F1" only shows shortcut text in the menu, while the key itself is
			// handled by HelpKeyBinding.
			InsertMenu(systemMenuHandle, 5, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty);
			InsertMenu(systemMenuHandle, 6, MF_BYPOSITION, HELPSYS_MENU_ID, Ru.SYRELIN.Localization.Properties.Resources.Help + "\tF1");
			InsertMenu(systemMenuHandle, 7, MF_BYPOSITION, ABOUTSYS_MENU_ID, Ru.SYRELIN.Localization.Properties.Resources.About);

			// FromHwnd can return null, so the hook is only added when an HwndSource exists for
			// the handle.
			var source = HwndSource.FromHwnd(handle);
			source?.AddHook(WndProc);
		}

		#endregion [.] Launcher_Loaded() [.]

		#region [.] Configurator_Loaded() [.]

		/// <summary>
		/// Same steps as Launcher_Loaded, but only a separator and About are inserted, so this menu
		/// has no Help item.
		/// </summary>
		public static void Configurator_Loaded(object sender, RoutedEventArgs e)
		{
			_ownerWindow = sender as Window;

			if (_ownerWindow == null)
			{
				var window = sender as RadWindow;
				if (window == null) return;

				_ownerWindow = Window.GetWindow(window);
				if (_ownerWindow == null) return;
			}

			var handle = Handle(_ownerWindow);

			if (handle == IntPtr.Zero)
			{
				return;
			}

			var systemMenuHandle = GetSystemMenu(handle, false);

			InsertMenu(systemMenuHandle, 5, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty);
			InsertMenu(systemMenuHandle, 6, MF_BYPOSITION, ABOUTSYS_MENU_ID, Ru.SYRELIN.Localization.Properties.Resources.About);

			var source = HwndSource.FromHwnd(handle);
			source?.AddHook(WndProc);
		}

		#endregion [.] Configurator_Loaded() [.]

		#region [.] HelpCommand [.]

		/// <summary>
		/// F1 with no modifiers runs HelpCommand; the binding is created once and cached.
		/// </summary>
		public static KeyBinding HelpKeyBinding => _helpKeyBinding ?? (_helpKeyBinding = new KeyBinding(HelpCommand, Key.F1, ModifierKeys.None));

		public static ICommand HelpCommand => _helpCommand ?? (_helpCommand = _commandsFactory.CreateRelayCommand(
			param =>
			{
				ShowHelp();
			},
			p => true));

		#endregion [.] HelpCommand [.]

		#region [.] ShowHelp() [.]

		public static void ShowHelp()
		{
			Helper.ShowHelp();
		}

		#endregion [.] ShowHelp() [.]

		#endregion [—] METHODS (public static) [—]

		#region [—] METHODS (private static) [—]

		#region [.] ShowAbout() [.]

		private static void ShowAbout()
		{
			Helper.ShowAboutDialog(_ownerWindow);
		}

		#endregion [.] ShowAbout() [.]

		#region [.] WndProc() [.]

		/// <summary>
		/// Only the two inserted ids set handled; every other message and system command passes on
		/// to normal processing. The return value is always zero.
		/// </summary>
		private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (msg == WM_SYSCOMMAND)
			{
				var id = wParam.ToInt32();

				if (id == HELPSYS_MENU_ID)
				{
					ShowHelp();
					handled = true;
				}
				else if (id == ABOUTSYS_MENU_ID)
				{
					Helper.ShowAboutDialog(_ownerWindow);
					handled = true;
				}
			}

			return IntPtr.Zero;
		}

		#endregion [.] WndProc() [.]

		#endregion [—] METHODS (private static) [—]
	}
}

/*
 * Sets the title text of the current process's main window through a User32 call.
 */
using System;
using System.Diagnostics;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.CommonInterfaces;

namespace Elvedex.SYRELIN.Application
{
	public class Win32TitleSetter : IWindowTitleSetter
	{
		private IntPtr _windowHandle;

		public void SetWindowTitle(string title)
		{
			// The handle is looked up once and then cached; while it is still zero, each call
			// looks it up again.
			if (_windowHandle == IntPtr.Zero)
			{
				Process currentProcess = Process.GetCurrentProcess();
				_windowHandle = currentProcess.MainWindowHandle;
			}

			User32Tool.SetWindowText(_windowHandle, title);
		}
	}
}

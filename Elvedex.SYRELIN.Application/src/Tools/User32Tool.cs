using System;
using System.Runtime.InteropServices;

namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Вызовы user32.dll.
    /// </summary>
    public static class User32Tool
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SetWindowText(IntPtr hWnd, string lpString);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Выводит окно на передний план (после модального диалога главное окно хоста может
        /// оказаться позади других).
        /// </summary>
        public static void SendWindowToFront(IntPtr hWnd)
        {
            SetForegroundWindow(hWnd);
        }
    }
}

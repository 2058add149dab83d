using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Символ, который клавиша даёт в текущей раскладке клавиатуры.
    /// </summary>
    public static class KeyEventUtility
    {
        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint uCode, uint uMapType);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out] StringBuilder pwszBuff, int cchBuff, uint wFlags);

        /// <summary>
        /// Символ клавиши с учётом нажатых модификаторов; пробел, если клавиша символа не даёт.
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            int virtualKey = KeyInterop.VirtualKeyFromKey(key);
            var keyboardState = new byte[256];
            GetKeyboardState(keyboardState);
            uint scanCode = MapVirtualKey((uint)virtualKey, 0);
            var buffer = new StringBuilder(2);
            int result = ToUnicode((uint)virtualKey, scanCode, keyboardState, buffer, buffer.Capacity, 0);
            return result > 0 ? buffer[0] : ' ';
        }
    }
}

using System;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;

namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Диалог настроек драйвера принтера над билетом печати очереди.
    /// </summary>
    public static class PrintSetting
    {
        private const int DmOutBuffer = 2;
        private const int DmInPrompt = 4;
        private const int DmInBuffer = 8;
        private const int IdOk = 1;

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, string pDeviceName, IntPtr pDevModeOutput, IntPtr pDevModeInput, int fMode);

        /// <summary>
        /// Показывает диалог драйвера для пользовательского билета очереди; возвращает изменённый
        /// билет или null, если пользователь отказался.
        /// </summary>
        public static PrintTicket GetPrintTicket(PrintQueue printQueue, IntPtr ownerHandle)
        {
            using (var converter = new PrintTicketConverter(printQueue.FullName, printQueue.ClientPrintSchemaVersion))
            {
                byte[] devMode = converter.ConvertPrintTicketToDevMode(printQueue.UserPrintTicket, BaseDevModeType.UserDefault);
                int outputSize = DocumentProperties(ownerHandle, IntPtr.Zero, printQueue.FullName, IntPtr.Zero, IntPtr.Zero, 0);
                if (outputSize <= 0)
                {
                    return null;
                }

                IntPtr input = Marshal.AllocHGlobal(devMode.Length);
                IntPtr output = Marshal.AllocHGlobal(outputSize);
                try
                {
                    Marshal.Copy(devMode, 0, input, devMode.Length);
                    int result = DocumentProperties(ownerHandle, IntPtr.Zero, printQueue.FullName, output, input, DmInBuffer | DmInPrompt | DmOutBuffer);
                    if (result != IdOk)
                    {
                        return null;
                    }

                    var changedDevMode = new byte[outputSize];
                    Marshal.Copy(output, changedDevMode, 0, outputSize);
                    return converter.ConvertDevModeToPrintTicket(changedDevMode);
                }
                finally
                {
                    Marshal.FreeHGlobal(input);
                    Marshal.FreeHGlobal(output);
                }
            }
        }
    }
}

using System;
using System.Printing;
using System.Printing.Interop;
using System.Runtime.InteropServices;

namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Окно настроек драйвера принтера (winspool DocumentProperties) над билетом печати очереди.
    /// </summary>
    public static class PrintSetting
    {
        private const int DmOutBuffer = 2;
        private const int DmInPrompt = 4;
        private const int DmInBuffer = 8;
        private const int IdOk = 1;

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string printerName, out IntPtr printerHandle, IntPtr printerDefaults);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr printerHandle);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int DocumentProperties(IntPtr windowHandle, IntPtr printerHandle, string deviceName, IntPtr devModeOutput, IntPtr devModeInput, int mode);

        /// <summary>
        /// Показывает окно настроек драйвера, начиная с пользовательского билета очереди, и
        /// возвращает билет с выбранными настройками; отмена даёт null.
        /// </summary>
        public static PrintTicket GetPrintTicket(PrintQueue printQueue, IntPtr windowHandle)
        {
            using (var converter = new PrintTicketConverter(printQueue.FullName, printQueue.ClientPrintSchemaVersion))
            {
                byte[] devModeIn = converter.ConvertPrintTicketToDevMode(printQueue.UserPrintTicket, BaseDevModeType.UserDefault);
                if (!OpenPrinter(printQueue.FullName, out IntPtr printerHandle, IntPtr.Zero))
                {
                    throw new PrintQueueException(Marshal.GetLastWin32Error(), "OpenPrinter", printQueue.FullName);
                }

                IntPtr input = IntPtr.Zero;
                IntPtr output = IntPtr.Zero;
                try
                {
                    int outputSize = DocumentProperties(windowHandle, printerHandle, printQueue.FullName, IntPtr.Zero, IntPtr.Zero, 0);
                    input = Marshal.AllocHGlobal(devModeIn.Length);
                    Marshal.Copy(devModeIn, 0, input, devModeIn.Length);
                    output = Marshal.AllocHGlobal(outputSize);
                    int result = DocumentProperties(windowHandle, printerHandle, printQueue.FullName, output, input, DmInBuffer | DmInPrompt | DmOutBuffer);
                    if (result != IdOk)
                    {
                        return null;
                    }

                    var devModeOut = new byte[outputSize];
                    Marshal.Copy(output, devModeOut, 0, outputSize);

                    return converter.ConvertDevModeToPrintTicket(devModeOut);
                }
                finally
                {
                    if (input != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(input);
                    }

                    if (output != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(output);
                    }

                    ClosePrinter(printerHandle);
                }
            }
        }
    }
}

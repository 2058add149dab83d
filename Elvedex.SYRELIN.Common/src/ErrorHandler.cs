using System;
using System.Runtime.CompilerServices;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.ErrorHandling.Informators;

namespace Elvedex.SYRELIN.Common
{
    /// <summary>
    /// The entry of error reporting: shows the error window, or writes the error to the log when
    /// the window is not to be shown or cannot be shown.
    /// </summary>
    public static class ErrorHandler
    {
        /// <summary>
        /// Asked before each error; when it returns true the error is only written to the log.
        /// </summary>
        public static event Func<bool> DontShowEvent;

        /// <summary>
        /// The message comes first in the report; the exception follows as its inner exception.
        /// </summary>
        public static void HandleError(string message, Exception e)
        {
            HandleError(new ApplicationException(message, e));
        }

        public static void HandleError(Exception e)
        {
            if (DontShowEvent?.Invoke() == true)
            {
                Log(e);
                return;
            }

            try
            {
                ShowDialog(e);
            }
            catch (Exception dialogException)
            {
                Log(e);
                Log(dialogException);
            }
        }

        private static void Log(Exception e)
        {
            FileLogger.Log(new ExceptionInformator(e).GetInfo());
        }

        /// <summary>
        /// Kept apart so that the window's types are loaded only when it is shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowDialog(Exception e)
        {
            Dialog.ShowMessage(e);
        }
    }
}

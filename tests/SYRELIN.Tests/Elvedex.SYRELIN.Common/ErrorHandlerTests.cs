/*
 * Checks that ErrorHandler.HandleError writes the message, the exception type and the exception
 * text to "Other Logs.txt" in FileLogger's log folder when a DontShowEvent handler returns true.
 * The GUID mark tells this run's entries apart from older lines in the same file.
 */
using System;
using System.IO;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Xunit;

namespace SYRELIN.Tests.Common
{
    public class ErrorHandlerTests
    {
        [Fact]
        public void ErrorGoesToTheLogWhenTheDialogIsNotToBeShown()
        {
            string mark = Guid.NewGuid().ToString();
            Func<bool> dontShow = () => true;
            // The event is static, so the handler is removed in finally, and a handler left behind
            // would change the behaviour of later tests.
            ErrorHandler.DontShowEvent += dontShow;
            try
            {
                ErrorHandler.HandleError("Не удалось сохранить план " + mark, new IOException("Диск занят " + mark));
            }
            finally
            {
                ErrorHandler.DontShowEvent -= dontShow;
            }

            string log = File.ReadAllText(Path.Combine(FileLogger.GetLogPath(), "Other Logs.txt"));
            Assert.Contains("Не удалось сохранить план " + mark, log);
            Assert.Contains("System.IO.IOException", log);
            Assert.Contains("Диск занят " + mark, log);
        }
    }
}

/*
 * Checks the text that `ExceptionInformator.GetInfo` builds. The report names the type and message
 * of the exception and of its inner exception, outer first, and an `ApplicationException` is typed
 * by its inner exception instead of by itself.
 */
using System;
using Elvedex.SYRELIN.ErrorHandling.Informators;
using Xunit;

namespace SYRELIN.Tests.ErrorHandling
{
    public class ExceptionInformatorTests
    {
        [Fact]
        public void ReportNamesTypeMessageAndInnerException()
        {
            var exception = new InvalidOperationException("План не сохранён", new TimeoutException("Сервер не ответил"));

            string report = new ExceptionInformator(exception).GetInfo();

            Assert.Contains("System.InvalidOperationException", report);
            Assert.Contains("План не сохранён", report);
            Assert.Contains("System.TimeoutException", report);
            Assert.Contains("Сервер не ответил", report);
            // Ordinal positions of the two messages show the outer exception is written before the
            // inner one.
            Assert.True(report.IndexOf("План не сохранён", StringComparison.Ordinal) < report.IndexOf("Сервер не ответил", StringComparison.Ordinal));
        }

        [Fact]
        public void ApplicationExceptionIsTypedByItsInnerException()
        {
            var exception = new ApplicationException("Ошибка отчёта", new ArgumentNullException("plan"));

            string report = new ExceptionInformator(exception).GetInfo();

            // The type label never names `ApplicationException`. It names the inner
            // `ArgumentNullException` instead.
            Assert.DoesNotContain("Тип исключения: System.ApplicationException", report);
            Assert.Contains("Тип исключения: System.ArgumentNullException", report);
        }
    }
}

/*
 * Checks how the CodeMeter helper reports a machine with no licence. Opening access throws an
 * Exception whose message starts with the CmAccess line for the firm and product codes, and
 * reading key data throws too. The network search lists only the local server, with its access
 * error and no licences. Messages are compared by prefix and fragment only, so the error code
 * between them is left unchecked.
 */
using System;
using System.Net;
using Elvedex.Common.CodeMeterHelper;
using Elvedex.Common.CodeMeterHelper.Model;
using Xunit;

namespace SYRELIN.Tests.ElvedexCommonCodeMeterHelper
{
    public class CodeDostupTests
    {
        [Fact]
        public void AccessIsRefusedWithTheCodeMeterErrorText()
        {
            var ex = Assert.Throws<Exception>(() => CodeDostup.AccessOpen(new CodeFirmProduct(10, 13)));
            Assert.StartsWith("Ошибка: CmAccess 10:13\nКод ошибки: ", ex.Message);
            Assert.Contains("\nТекст ошибки: No licence found", ex.Message);

            // A third constructor argument leaves the first line of the message as firm:product.
            ex = Assert.Throws<Exception>(() => CodeDostup.AccessOpen(new CodeFirmProduct(10, 13, 7)));
            Assert.StartsWith("Ошибка: CmAccess 10:13\n", ex.Message);
        }

        [Fact]
        public void NoKeyDataIsReadWithoutALicence()
        {
            var key = new CodeFirmProduct(10, 13);
            // The user name has a placeholder for a missing entry, but not for a refused access.
            Assert.Throws<Exception>(() => CodeGetInfo.UserName(key));
            Assert.Throws<Exception>(() => CodeGetInfo.SerialKey(key));
            Assert.Throws<Exception>(() => CodeGetInfo.MaintenancePeriodEnd(key));
        }

        [Fact]
        public void TheLocalServerIsListedWithItsAccessError()
        {
            var servers = CodeDostup.FoundNetworkServerAndLicenses();

            var local = Assert.Single(servers);
            Assert.Equal(IPAddress.Loopback, local.IpAddrServer);
            Assert.StartsWith("Ошибка: CmAccess(SubSystem)\nКод ошибки: ", local.ErrorText);
            Assert.Empty(local.Licenses);
        }
    }
}

/*
 * Collects a scanned server's address, its licenses and the last error met while querying it.
 */
using System.Collections.Generic;
using System.Net;

namespace Elvedex.Common.CodeMeterHelper.Model
{
    public class CodeServer
    {
        public IPAddress IpAddrServer;
        /// <summary>
        /// Stays null unless opening or querying this server failed; then the latest failure
        /// message is kept.
        /// </summary>
        public string ErrorText;
        public int CountLicenses { get { return Licenses.Count; } }
        public List<CodeLicenses> Licenses = new List<CodeLicenses>();

        public CodeServer(IPAddress ipAddrServer)
        {
            IpAddrServer = ipAddrServer;
        }
    }
}

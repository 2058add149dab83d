// Stand-in for the CodeMeter runtime API (WibuCmNET): a licence server that refuses every access.
using System;

namespace CodeMeter
{
    /// <summary>
    /// Entry point of the CodeMeter calls. No CodeMeter runtime stands behind it: no access opens, so no key,
    /// setting or date can make a licence check pass. The last error is kept per thread across instances.
    /// </summary>
    public class Api
    {
        /// <summary>Error code set when an access finds no licence.</summary>
        public const uint NoLicenceFound = 1;

        /// <summary>Error code set when a call gets a handle that no access opened.</summary>
        public const uint InvalidHandle = 2;

        [ThreadStatic]
        private static uint _lastErrorCode;

        public HCMSysEntry CmAccess(CmAccessOption option, CmAccess access)
        {
            _lastErrorCode = NoLicenceFound;
            return null;
        }

        public HCMSysEntry CmAccess2(CmAccessOption option, CmAccess2 access)
        {
            _lastErrorCode = NoLicenceFound;
            return null;
        }

        public bool CmRelease(HCMSysEntry entry)
        {
            _lastErrorCode = InvalidHandle;
            return false;
        }

        public string[] CmGetServers(CmGetServersOption option)
        {
            int addressesNeeded;
            return CmGetServers(option, out addressesNeeded);
        }

        /// <summary>No server answers: an empty list and no further addresses.</summary>
        public string[] CmGetServers(CmGetServersOption option, out int addressesNeeded)
        {
            _lastErrorCode = 0;
            addressesNeeded = 0;
            return new string[0];
        }

        /// <summary>Only an opened handle has information, and none is ever opened.</summary>
        public object CmGetInfo(HCMSysEntry entry, CmGetInfoOption option)
        {
            _lastErrorCode = InvalidHandle;
            return null;
        }

        public uint CmGetLastErrorCode()
        {
            return _lastErrorCode;
        }

        public string CmGetLastErrorText(CmGetLastErrorTextOption option)
        {
            switch (_lastErrorCode)
            {
                case 0:
                    return string.Empty;
                case NoLicenceFound:
                    return "No licence found: no CodeMeter runtime is available.";
                case InvalidHandle:
                    return "Invalid handle.";
                default:
                    return "Error " + _lastErrorCode + ".";
            }
        }
    }
}

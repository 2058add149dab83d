// Stand-in for the CodeMeter runtime API (WibuCmNET): options and data types that its calls take and return.
using System;
using System.Net;

namespace CodeMeter
{
    /// <summary>Handle of an opened access; the stand-in never hands one out.</summary>
    public class HCMSysEntry
    {
    }

    public enum CmAccessOption
    {
        CM_ACCESS_LICENSE,
        CM_ACCESS_CMACTLICENSE,
        CM_ACCESS_CMDYNAMIC,
        CM_ACCESS_SUBSYSTEM
    }

    [Flags]
    public enum CmGetServersOption
    {
        CM_GETSERVERS_BROADCAST = 1,
        CM_GETSERVERS_TCPIP = 2,
        CM_GETSERVERS_RETURN_Addresses = 4,
        CM_GETSERVERS_NEXT = 8
    }

    public enum CmGetInfoOption
    {
        CM_GEI_NetInfoCluster,
        CM_GEI_NetInfoUserExt,
        CM_GEI_GetEntryList,
        CM_GEI_BoxNEntry2,
        CM_GEI_BoxInfo
    }

    public enum CmGetLastErrorTextOption
    {
        CM_GLET_English
    }

    /// <summary>What an access asks for.</summary>
    public class CmAccess
    {
        [Flags]
        public enum Option
        {
            CM_ACCESS_LOCAL = 1,
            CM_ACCESS_STATIONSHARE = 2,
            CM_ACCESS_NETWORK_ADDRESS = 4
        }

        public Option Ctrl { get; set; }
        public uint FirmCode { get; set; }
        public uint ProductCode { get; set; }
        public uint FeatureCode { get; set; }
        public IPAddress IPv4Address { get; set; }
    }

    /// <summary>An access that also carries the caller's credential.</summary>
    public class CmAccess2
    {
        public CmCredential Credential { get; set; }
        public CmAccess.Option Ctrl { get; set; }
        public uint FirmCode { get; set; }
        public uint ProductCode { get; set; }
    }

    public class CmCredential
    {
        public string UserDefinedText { get; set; }
        public string Username { get; set; }
        public uint MaxLifeTime { get; set; }
    }

    /// <summary>One licence entry of a server.</summary>
    public class CmNetInfoCluster
    {
        public uint FirmCode { get; set; }
        public uint ProductCode { get; set; }
        public uint FeatureMap { get; set; }
        public uint TotalLicenses { get; set; }
        public uint UsedLicenses { get; set; }
        public uint FreeLicenses { get; set; }
        public uint ExclusiveLicenses { get; set; }
        public uint LicenseQuantity { get; set; }
        public uint StationShareLicenses { get; set; }
        public uint UserLimitLicenses { get; set; }
        public uint NoUserLimitLicenses { get; set; }
        public ushort ProductItemRef { get; set; }
        public ushort Mask { get; set; }
        public uint Serial { get; set; }
    }

    /// <summary>One user of a server's licence.</summary>
    public class CmNetInfoUserExt
    {
        public uint ID { get; set; }
        public uint AccessMode { get; set; }
        public string ClientAddress { get; set; }
        public uint FirmCode { get; set; }
        public uint ProductCode { get; set; }
        public ushort ProductItemRef { get; set; }
        public ushort Mask { get; set; }
        public uint Serial { get; set; }
        public CmCredential Credential { get; set; }
    }

    /// <summary>One data entry of a key; Ctrl holds the type in its low and the extended type in its high 16 bits.</summary>
    public class CmEntryData
    {
        public uint Ctrl { get; set; }
        public byte[] Data { get; set; }
    }

    public class CmTime
    {
        public uint SecondsSince01_01_2000 { get; set; }
        public uint Year { get; set; }
        public uint Month { get; set; }
        public uint Day { get; set; }
        public uint Hours { get; set; }
        public uint Minutes { get; set; }
        public uint Seconds { get; set; }
    }

    public class CmBoxEntry2
    {
        public CmTime MaintenancePeriodEnd { get; set; }
    }

    public class CmBoxInfo
    {
        public ushort BoxMask { get; set; }
        public uint SerialNumber { get; set; }
    }
}

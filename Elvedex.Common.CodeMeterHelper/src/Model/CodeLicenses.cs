/*
 * Records the license counts of one cluster on a CodeMeter server together with the users holding
 * it. The counts are copied as the server reported them. Corresponding starts empty and is filled
 * after construction, and CountCorresponding is derived from it.
 */
using System.Collections.Generic;

namespace Elvedex.Common.CodeMeterHelper.Model
{
    public class CodeLicenses
    {
        public uint FirmCode;
        public uint ProductCode;
        public uint FeatureMap;
        public uint TotalLicenses;
        public uint UsedLicenses;
        public uint FreeLicenses;
        public uint ExclusiveLicenses;
        public uint LicenseQuantity;
        public uint StationShareLicenses;
        public uint UserLimitLicenses;
        public uint NoUserLimitLicenses;
        public ushort ProductItemRef;

        public string SerialKey;
        public int CountCorresponding { get { return Corresponding.Count; } }
        /// <summary>
        /// Filled by FoundNetworkServerAndLicenses with users matched on Serial, FirmCode and
        /// ProductItemRef.
        /// </summary>
        public List<CodeCorresponding> Corresponding = new List<CodeCorresponding>();

        public CodeLicenses(uint firmCode, uint productCode, uint featureMap, uint totalLicenses, uint usedLicenses,
            uint freeLicenses, uint exclusiveLicenses, uint licenseQuantity, uint stationShareLicenses,
            uint userLimitLicenses, uint noUserLimitLicenses, ushort productItemRef, ushort mask, uint serial)
        {
            FirmCode = firmCode;
            ProductCode = productCode;
            FeatureMap = featureMap;
            TotalLicenses = totalLicenses;
            UsedLicenses = usedLicenses;
            FreeLicenses = freeLicenses;
            ExclusiveLicenses = exclusiveLicenses;
            LicenseQuantity = licenseQuantity;
            StationShareLicenses = stationShareLicenses;
            UserLimitLicenses = userLimitLicenses;
            NoUserLimitLicenses = noUserLimitLicenses;
            ProductItemRef = productItemRef;
            // Mask and serial are kept only as the "mask-serial" string, e.g. 3 and 12345 give
            // "3-12345".
            SerialKey = string.Format("{0}-{1}", mask, serial);
        }
    }
}

/*
 * Converts ResourceRole values to the string codes used in serialized data and back: None "0",
 * Resource "1", Department "2", GroupCompany "3", Position "4". Both directions throw
 * ArgumentOutOfRangeException for anything else, a null string included, since it falls to the
 * default case.
 */
using System;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// holds extension of enum
    /// </summary>
    internal static class ResourceRoleExtension
    {
        internal static string GetSerializedValue(this ResourceRole role)
        {
            switch (role)
            {
                case ResourceRole.None:
                    return "0";
                case ResourceRole.Resource:
                    return "1";
                case ResourceRole.Position:
                    return "4";
                case ResourceRole.Department:
                    return "2";
                case ResourceRole.GroupCompany:
                    return "3";
                default:
                    // Any role value outside the five listed cases, such as an integer cast to
                    // ResourceRole, ends here.
                    throw new ArgumentOutOfRangeException("role", role, null);
            }
        }

        /// Deserialization
        internal static ResourceRole GetDeserializedValue(this string serializedRole)
        {
            // This switch must stay the exact inverse of GetSerializedValue; for example Position
            // gives "4" and "4" gives Position again.
            switch (serializedRole)
            {
                case "0":
                    return ResourceRole.None;
                case "1":
                    return ResourceRole.Resource;
                case "4":
                    return ResourceRole.Position;
                case "2":
                    return ResourceRole.Department;
                case "3":
                    return ResourceRole.GroupCompany;
                default:
                    throw new ArgumentOutOfRangeException("serializedRole", serializedRole, null);
            }
        }
    }
}

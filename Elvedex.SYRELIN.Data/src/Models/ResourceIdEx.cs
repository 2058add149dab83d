using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.Data.Models
{
    public static class ResourceIdEx
    {
        /// <summary>
        /// Serialize resourceId or returns null
        /// </summary>
        /// <returns></returns>
        public static string Serialize([CanBeNull] this ResourceId? resourceId)
        {
            return resourceId?.Serialize();
        }

        /// <summary>
        /// Deserialize value, could return null
        /// </summary>
        public static ResourceId? DeserializeOpt([CanBeNull] string serialized)
        {
            // Unlike IdExtensions.DeserializeOpt, an empty string also returns null here without
            // being parsed.
            if (string.IsNullOrEmpty(serialized))
                return null;

            var result = ResourceId.Deserialize(serialized);
            // An empty ResourceId is reported as null, so an absent and an empty responsible
            // resource read back the same.
            if (result == ResourceId.Empty)
                return null;

            return result;
        }
    }
}

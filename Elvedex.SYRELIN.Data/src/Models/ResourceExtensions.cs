using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Elvedex.SYRELIN.Data.Models
{
    public static class ResourceExtensions
    {
        /// <summary>
        /// Разбирает строку назначений вида "1#5, 1#7[50%]" в словарь ресурс -> процент загрузки.
        /// An entry without "[n%]" is a full 100% assignment; a resource listed twice keeps its
        /// first entry. A null or empty string gives an empty dictionary.
        /// </summary>
        public static IDictionary<ResourceId, decimal> ResourcesUsageList(this string resourceString)
        {
            var result = new Dictionary<ResourceId, decimal>();
            if (string.IsNullOrEmpty(resourceString))
                return result;

            foreach (var entry in resourceString.Split(','))
            {
                var id = entry;
                decimal usage = 100;
                var bracket = entry.IndexOf('[');
                if (bracket != -1)
                {
                    decimal.TryParse(entry.Substring(bracket).Trim(' ', '[', ']', '%'), NumberStyles.Number, CultureInfo.InvariantCulture, out usage);
                    id = entry.Substring(0, bracket);
                }

                var resourceId = ResourceId.Deserialize(id.Trim());
                if (!result.ContainsKey(resourceId))
                {
                    result.Add(resourceId, usage);
                }
            }

            return result;
        }

        /// <summary>
        /// Строка назначения ресурса: full 100% is written as the id alone, any other usage as
        /// "id[n%]", which <see cref="ResourcesUsageList"/> reads back.
        /// </summary>
        public static string GetAssigmentsString(this ResourceId resourceId, decimal usage)
        {
            if (usage == 100)
                return resourceId.Serialize();

            return string.Format(CultureInfo.InvariantCulture, "{0}[{1}%]", resourceId.Serialize(), usage);
        }

        public static Resource GetFakeResource(ResourceRole role)
        {
            return new FakeResource(role);
        }

        public static Resource GetFakeResource(ResourceId id, string name, ResourceRole role)
        {
            return new FakeResource(role) { ResourceId = id, Name = name };
        }

        /// <summary>
        /// Searches the whole current level before descending, so a match nearer the root is
        /// found first; returns null when absent.
        /// </summary>
        public static Resource FindResource(this IEnumerable<Resource> resources, ResourceId resourceId)
        {
            var allRes = resources as IList<Resource> ?? resources.ToList();
            var curr = allRes.FirstOrDefault(res => res.ResourceId.Equals(resourceId));
            if (curr != null) return curr;
            foreach (var res in allRes)
            {
                if (res.Resources != null)
                {
                    curr = FindResource(res.Resources, resourceId);
                    if (curr != null) return curr;
                }
            }
            return null;
        }

        /// <summary>
        /// Дерево ресурсов в плоский список: each parent comes before its children.
        /// </summary>
        public static List<Resource> ResourcesTreeToList(this IEnumerable<Resource> resourcesTree)
        {
            var result = new List<Resource>();
            foreach (var resource in resourcesTree)
            {
                result.Add(resource);
                if (resource.Resources != null)
                {
                    result.AddRange(resource.Resources.ResourcesTreeToList());
                }
            }
            return result;
        }
    }
}

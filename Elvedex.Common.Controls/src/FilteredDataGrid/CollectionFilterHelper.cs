using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Elvedex.Common.Controls.FilteredDataGrid
{
    /// <summary>
    /// The values of an enum as Key/Value pairs (the value and its description) for combo boxes and
    /// filters.
    /// </summary>
    public static class CollectionFilterHelper
    {
        /// <summary>
        /// The values not marked [Browsable(false)], with their description, or their name when
        /// they have none.
        /// </summary>
        public static List<KeyValuePair<object, string>> GetBrowasebleVariants<T>()
        {
            return typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => field.GetCustomAttribute<BrowsableAttribute>()?.Browsable != false)
                .Select(field => new KeyValuePair<object, string>(field.GetValue(null), field.GetCustomAttribute<DescriptionAttribute>()?.Description ?? field.Name))
                .ToList();
        }

        /// <summary>
        /// "All" (a null key, which means no filter) followed by the browsable values.
        /// </summary>
        public static List<KeyValuePair<object, string>> GetVariantsWithAll<T>()
        {
            var variants = new List<KeyValuePair<object, string>> { new KeyValuePair<object, string>(null, "Все") };
            variants.AddRange(GetBrowasebleVariants<T>());
            return variants;
        }
    }
}

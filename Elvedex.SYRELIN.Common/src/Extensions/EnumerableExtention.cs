using System.Collections.Generic;
using System.Linq;

namespace Elvedex.SYRELIN.Common.Extensions
{
    public static class EnumerableExtention
    {
        /// <summary>
        /// Разбивает коллекцию на части равной длинны.
        /// Последняя часть, если не хватает элементов для заполнения, заполняется сколько получится.
        /// </summary>
        public static List<List<T>> Split<T>(this IEnumerable<T> source, uint groupBy = 1)
        {
            if (groupBy == 0)
            {
                return null;
            }

            return source.Select((x, i) => new { Index = i, Value = x })
                 .GroupBy(x => x.Index / groupBy)
                 .Select(x => x.Select(v => v.Value).ToList())
                 .ToList();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;

namespace Elvedex.Common.Collection
{
    /// <summary>
    /// Extensions that join sequence items into a single string.
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Получить строку с разделителями
        /// </summary>
        /// <param name="collection">коллекция с данными</param>
        /// <param name="spliteString">разделитель элементов</param>
        /// <param name="getDescription">Функция получения описания элемента, по умолчанию ToString</param>
        /// <typeparam name="TItem">тип элементов коллекции</typeparam>
        /// <returns>строка с разделителями</returns>
        public static string ToStringWithSplitter<TItem>(this IEnumerable<TItem> collection, string spliteString = ", ", Func<TItem, string> getDescription = null)
        {
            // The default description calls ToString on each item, so a null item throws
            // NullReferenceException.
            if (getDescription == null)
                getDescription = item => item.ToString();

            var description = new StringBuilder();
            // The sequence is enumerated only once, so one-shot sequences work. For {1, 2, 3} the
            // result is "1, 2, 3"; an empty sequence gives "".
            var items = collection.GetEnumerator();
            if (items.MoveNext())
                description.Append(getDescription(items.Current));
            while (items.MoveNext())
            {
                description.Append(spliteString);
                description.Append(getDescription(items.Current));
            }

            return description.ToString();
        }
    }
}

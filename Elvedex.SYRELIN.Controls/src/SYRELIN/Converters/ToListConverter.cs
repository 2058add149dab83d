using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace SYRELIN.Converters
{
    /// <summary>
    /// Конвертер IEnumerable<T> в List<T> (для сортировки в датагриде)
    /// </summary>
    public class ToListConverter : IValueConverter
    {
        /// <summary>
        /// Builds a List&lt;T&gt; from any sequence so the data grid gets a list it can sort. T is
        /// the most derived runtime type shared by the non-null items.
        /// </summary>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value == null || !(value is IEnumerable))
                return null;

            var val = (IEnumerable)value;

            var valEnumerator = val.GetEnumerator();
            // An empty sequence returns null, not an empty list, because there is no item to take
            // the element type from.
            if (!valEnumerator.MoveNext())
            {
                return null;
            }

            var genlist = typeof(List<>);
            
            // The element type is the most derived type shared by the non-null items, so that every
            // item, including null, can be added.
            Type type = null;
            var hasNull = false;
            foreach (var item in val)
            {
                if (item == null)
                {
                    hasNull = true;
                    continue;
                }
                var itemType = item.GetType();
                if (type == null)
                    type = itemType;
                while (!type.IsAssignableFrom(itemType))
                    type = type.BaseType;
            }
            if (type == null || (hasNull && type.IsValueType))
                type = typeof(object);
            var concreteType = genlist.MakeGenericType(new Type[] { type });

            // Создаем новый список и добавляем в него исходные объекты
            var list = concreteType.GetConstructor(Type.EmptyTypes).Invoke(null);
            MethodInfo mi = concreteType.GetMethod("Add");
            // The source is enumerated again from the start, so the first item is included.
            foreach (var obj in val)
                mi.Invoke(list, new object[] { obj });

            return list;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}

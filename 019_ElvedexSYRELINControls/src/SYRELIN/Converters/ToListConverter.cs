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
        /// the runtime type of the first item.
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
            
            // A null first item throws here. Any later item not assignable to this type makes the
            // reflective Add throw.
            var type =  valEnumerator.Current.GetType();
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

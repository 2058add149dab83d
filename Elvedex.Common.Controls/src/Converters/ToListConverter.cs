using System;
using System.Windows.Data;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Elvedex.Common.Controls.Converters
{
    /// <summary>
    /// Copies any sequence into a new List&lt;T&gt;, where T is the runtime type of the first
    /// element, widened to a base type that accepts every element. A null or non-sequence value gives null.
    /// </summary>
    public class ToListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is IEnumerable))
            {
                return null;
            }

            var enumerable = (IEnumerable)value;
            
            var enumerator = enumerable.GetEnumerator();
            // An empty sequence gives null, not an empty list.
            if (!enumerator.MoveNext())
            {
                return null;
            }

            var listType = typeof (List<>);
            // The first item sets the starting T; a null first item gives List<object>. T is then
            // widened to a base type until every later item is assignable to it.
            var valueType = enumerator.Current != null ? enumerator.Current.GetType() : typeof(object);
            while (enumerator.MoveNext())
            {
                var current = enumerator.Current;
                while (current != null ? !valueType.IsInstanceOfType(current) : valueType.IsValueType)
                {
                    valueType = valueType.BaseType;
                }
            }
            
            Type genericType = listType.MakeGenericType(new[] { valueType });
            
            var cstor = genericType.GetConstructor(new Type[] {});
            object list = cstor.Invoke(new object[] {});

            MethodInfo addMethod = genericType.GetMethod("Add");

            // The sequence is enumerated a second time here, so it must support re-enumeration.
            foreach (var item in enumerable)
            {
                addMethod.Invoke(list, new object[] { item });
            }

            return list;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

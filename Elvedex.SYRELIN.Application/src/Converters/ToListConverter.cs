using System;
using System.Windows.Data;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Application.Converters
{
    public class ToListConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Copies the sequence into a List typed by the closest common runtime type of its elements. Null, a
        /// non-sequence or an empty sequence returns null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(value is IEnumerable))
            {
                return null;
            }

            IEnumerable res = (IEnumerable)value;
            var enumer = res.GetEnumerator();

            if (!enumer.MoveNext())
            {
                return null;
            }

            Type templateList = typeof(List<>);
            // The element type is the closest common base of the non-null items, or object.
            // The sequence is enumerated more than once.
            Type entityType = null;
            bool hasNull = false;
            foreach (var i in res)
            {
                if (i == null)
                {
                    hasNull = true;
                    continue;
                }
                Type t = i.GetType();
                if (entityType == null)
                {
                    entityType = t;
                }
                while (!entityType.IsAssignableFrom(t))
                {
                    entityType = entityType.BaseType;
                }
            }
            if (entityType == null || (hasNull && entityType.IsValueType))
            {
                entityType = typeof(object);
            }
            var list = templateList.MakeGenericType(entityType).GetConstructor(new Type[0]).Invoke(new object[0]);
            MethodInfo add = templateList.MakeGenericType(entityType).GetMethod("Add");

            foreach (var i in res)
            {
                add.Invoke(list, new object[] { i });
            }
            return list;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}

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
        /// Copies the sequence into a List typed by the runtime type of its first element. Null, a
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
            // A null first element throws here, and a later element of another type fails in Add.
            // The sequence is enumerated twice.
            Type entityType = enumer.Current.GetType();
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

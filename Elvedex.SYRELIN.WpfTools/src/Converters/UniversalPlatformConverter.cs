/*
 * Ignores the bound value and returns the second element of the parameter when it is an array of
 * the target type, or that type's default otherwise.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;


namespace Elvedex.SYRELIN.WpfTools.Converters
{
	public class UniversalPlatformConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Получение метода параметризованного типом targetType для делегата
			var method = GetType().GetMethod("GetParameter", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(object) }, null);
			// Closes GetParameter over targetType, so targetType double with parameter new
			// double[] {1, 2} returns 2. An array shorter than two elements throws, and Invoke
			// wraps that in TargetInvocationException.
			method = method.MakeGenericMethod(targetType);

			// Вызов метода, получающего нужный параметр
			var result = method.Invoke(this, new[]{parameter});
			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		private T GetParameter<T>(object parameter)
		{
			var param = parameter as T[];
			if (param != null)
			{
				return param[1];
			}

			return default(T);
		}
	}
}

/*
 * Typed wrappers over reflection's GetCustomAttributes: they ask for attributes of type T, derived
 * attribute types included, and cast the result lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Elvedex.SYRELIN.Common.Extensions
{
	public static class CustomAttributeExtensions
	{
		public static IEnumerable<T> GetCustomAttributes<T>(this MemberInfo element, bool inherit) where T : Attribute
		{
			return element.GetCustomAttributes(typeof(T), inherit).Cast<T>();
		}

		public static IEnumerable<T> GetCustomAttributes<T>(this Type element, bool inherit) where T : Attribute
		{
			return element.GetCustomAttributes(typeof(T), inherit).Cast<T>();
		}
	}
}

using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Omu.ValueInjecter;
using Omu.ValueInjecter.Injections;

namespace Elvedex.SYRELIN.Common.DeepClone
{
	/// <summary>
	/// ValueInjecter injection that copies properties with the same name into the target and
	/// deep-copies reference values. Any failure for one property is swallowed, so that property is
	/// simply left unset.
	/// </summary>
	public class CloneInjection : LoopInjection
	{
		protected override void Execute(PropertyInfo sp, object source, object target)
		{
			try
			{
				var tp = target.GetType().GetProperty(sp.Name);

				if (tp == null)
					return;

				var val = sp.GetValue(source, null);

				if (val == null)
					return;

				// Null source values are skipped, so the target keeps its own default for them.
				if (sp.CanWrite)
					tp.SetValue(target, GetClone(sp, val), null);
			}
			catch { }
		}

		private static object GetClone(PropertyInfo sp, object val)
		{
			//if the prop is a ValueType (or string), we do not want to clone it, because they are immutable
			try
			{
				if (sp.PropertyType.IsValueType || sp.PropertyType == typeof(string))
					return val;

				// Array elements that are reference types are copied into new instances, which
				// requires a parameterless constructor. A null element would throw here, and the
				// whole property would then be dropped.
				if (sp.PropertyType.IsArray)
				{
					Array valAsArray = val as Array;
					Array arr = valAsArray.Clone() as Array;
					for (int idx = 0; idx < valAsArray.Length; idx++)
					{
						// For each object in the array, run the CloneInjection
						object obj = valAsArray.GetValue(idx);
						if (!obj.GetType().IsValueType && !(obj is string))
						{
							arr.SetValue(Activator.CreateInstance(obj.GetType()).InjectFrom<CloneInjection>(obj), idx);
						}
					}
					return arr;
				}

				// Only the first generic argument is used. Any enumerable generic type other than
				// ObservableCollection becomes a List; a property that can't hold a List (a
				// dictionary, a set) gets a copy of its own type made from the value, holding the
				// same items.
				if (sp.PropertyType.IsGenericType)
				{
					Type genericType = sp.PropertyType.GetGenericArguments()[0];
					Type observableColType = typeof(ObservableCollection<>).MakeGenericType(genericType);
					Type collType;
					if (sp.PropertyType == observableColType)
						collType = observableColType;
					else if (sp.PropertyType.GetGenericTypeDefinition().GetInterfaces().Contains(typeof(IEnumerable)))
						collType = typeof(System.Collections.Generic.List<>).MakeGenericType(genericType);
					else
						return val;
					if (!sp.PropertyType.IsAssignableFrom(collType))
						return Activator.CreateInstance(sp.PropertyType, val);
					object coll = Activator.CreateInstance(collType);
					MethodInfo addMethod = collType.GetMethod("Add");

					foreach (var o in val as System.Collections.IEnumerable)
						addMethod.Invoke(coll, new object[] { genericType.IsValueType || genericType == typeof(string) ? o : GetDeepClone(o, o.GetType(), genericType) });
					return coll;
				}

				return GetDeepClone(val, val.GetType(), sp.PropertyType);
			}
			catch
			{
				throw new Exception();
			}
		}

		private static object GetDeepClone(object o, Type objectType, Type genericType = null)
		{
			try
			{
				if (o == null)
					return o;
				// Objects that implement IDeepCloneable for the declared type clone themselves.
				// All others are rebuilt with a parameterless constructor and a recursive
				// injection.
				Type deepCloneType = typeof(IDeepCloneable<>).MakeGenericType(genericType ?? objectType);
				if (o.GetType().GetInterfaces().Contains(deepCloneType))
					return deepCloneType.GetMethod("DeepClone").Invoke(o, null);
				return Activator.CreateInstance(objectType).InjectFrom<CloneInjection>(o);
			}
			catch
			{
				throw new Exception();
			}
		}
	}
}

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;

namespace Elvedex.SYRELIN.WpfTools.Mvvm
{
	/// <summary>
	/// Builds, once per handler method, the forwarder that FastSmartWeakEvent calls: it reads the
	/// target from the weak reference, returns true when the target is gone, and otherwise calls
	/// the handler and returns false.
	/// </summary>
	internal static class FastSmartWeakEventForwarderProvider
	{
		internal delegate bool ForwarderDelegate(WeakReference wr, object sender, EventArgs e);

		private static readonly MethodInfo GetTarget = typeof(WeakReference).GetMethod("get_Target");

		private static readonly Type[] ForwarderParameters = { typeof(WeakReference), typeof(object), typeof(EventArgs) };

		private static readonly Dictionary<MethodInfo, ForwarderDelegate> Forwarders = new Dictionary<MethodInfo, ForwarderDelegate>();

		internal static ForwarderDelegate GetForwarder(MethodInfo method)
		{
			lock (Forwarders)
			{
				ForwarderDelegate forwarder;
				if (Forwarders.TryGetValue(method, out forwarder))
				{
					return forwarder;
				}
			}

			// A closure's target is the compiler's display object, which only the delegate keeps
			// alive, so the handler would be lost at the next collection.
			if (method.DeclaringType.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length != 0)
			{
				throw new ArgumentException("Cannot create weak event to anonymous method with closure.");
			}

			var parameters = method.GetParameters();
			var dynamicMethod = new DynamicMethod("FastSmartWeakEvent", typeof(bool), ForwarderParameters, method.DeclaringType);
			var il = dynamicMethod.GetILGenerator();

			if (!method.IsStatic)
			{
				il.Emit(OpCodes.Ldarg_0);
				il.EmitCall(OpCodes.Callvirt, GetTarget, null);
				il.Emit(OpCodes.Dup);
				var alive = il.DefineLabel();
				il.Emit(OpCodes.Brtrue, alive);
				il.Emit(OpCodes.Pop);
				il.Emit(OpCodes.Ldc_I4_1);
				il.Emit(OpCodes.Ret);
				il.MarkLabel(alive);
				il.Emit(OpCodes.Castclass, method.DeclaringType);
			}

			il.Emit(OpCodes.Ldarg_1);
			il.Emit(OpCodes.Ldarg_2);
			il.Emit(OpCodes.Castclass, parameters[1].ParameterType);
			il.EmitCall(OpCodes.Call, method, null);
			il.Emit(OpCodes.Ldc_I4_0);
			il.Emit(OpCodes.Ret);

			var result = (ForwarderDelegate)dynamicMethod.CreateDelegate(typeof(ForwarderDelegate));
			lock (Forwarders)
			{
				Forwarders[method] = result;
			}
			return result;
		}
	}
}

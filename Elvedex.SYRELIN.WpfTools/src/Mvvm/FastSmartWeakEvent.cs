/*
 * Holds event handlers for a delegate type T without keeping their targets alive. Each handler is
 * stored as its method, a weak reference to its target (null for static methods) and a forwarder
 * obtained for that method. The static constructor checks once per T that it is a void delegate
 * taking an object and an EventArgs-derived argument, and throws otherwise. Raise calls each
 * stored forwarder with its weak reference. Entries whose targets have been collected are pruned
 * when the list is about to grow, during Remove, and after a Raise in which a forwarder returned
 * true.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Elvedex.SYRELIN.WpfTools.Mvvm
{
	public sealed class FastSmartWeakEvent<T> where T : class
	{
		#region Structs

		private struct EventEntry
		{
			#region Fields

			public readonly FastSmartWeakEventForwarderProvider.ForwarderDelegate Forwarder;
			public readonly MethodInfo TargetMethod;
			public readonly WeakReference TargetReference;

			#endregion

			#region Constructors

			public EventEntry(FastSmartWeakEventForwarderProvider.ForwarderDelegate forwarder, 
				MethodInfo targetMethod, WeakReference targetReference)
			{
				Forwarder = forwarder;
				TargetMethod = targetMethod;
				TargetReference = targetReference;
			}

			#endregion
		}

		#endregion

		#region Fields

		private readonly List<EventEntry> eventEntries = new List<EventEntry>();

		#endregion

		#region Constructors

		static FastSmartWeakEvent()
		{
			if (!typeof (T).IsSubclassOf(typeof (Delegate)))
			{
				throw new ArgumentException("T must be a delegate type");
			}

			var invoke = typeof (T).GetMethod("Invoke");
			if (invoke == null || invoke.GetParameters().Length != 2)
			{
				throw new ArgumentException("T must be a delegate type taking 2 parameters");
			}

			if (invoke.GetParameters()[0].ParameterType != typeof (object))
			{
				throw new ArgumentException("The first delegate parameter must be of type 'object'");
			}

			var secondParam = invoke.GetParameters()[1];
			if (!typeof (EventArgs).IsAssignableFrom(secondParam.ParameterType))
			{
				throw new ArgumentException("The second delegate parameter must be derived from type 'EventArgs'");
			}

			if (invoke.ReturnType != typeof(void))
			{
				throw new ArgumentException("The delegate return type must be void.");
			}
		}

		#endregion

		#region Public Methods

		public void Add(T eh)
		{
			if (eh != null)
			{
				var d = (Delegate) (object) eh;
				// Dead entries are swept only when the list is full, so pruning happens just
				// before the list would need to grow.
				if (eventEntries.Count == eventEntries.Capacity)
				{
					RemoveDeadEntries();
				}

				var mi = d.Method;
				var target = d.Target;
				var reference = target != null ? new WeakReference(target) : null;

				eventEntries.Add(new EventEntry(
					FastSmartWeakEventForwarderProvider.GetForwarder(mi), mi, reference));
			}
		}

		private void RemoveDeadEntries()
		{
			eventEntries.RemoveAll(ee => ee.TargetReference != null && !ee.TargetReference.IsAlive);
		}

		public void Remove(T eh)
		{
			if (eh != null)
			{
				var d = (Delegate) (object) eh;

				var tgt = d.Target;
				var mi = d.Method;

				// The scan runs from the end so that RemoveAt does not shift unvisited entries,
				// and it stops after the first match, so one Remove undoes one Add.
				for (var i = eventEntries.Count - 1; i >= 0; i--)
				{
					var ee = eventEntries[i];

					if (ee.TargetReference != null)
					{
						var o = ee.TargetReference.Target;
						if (o == null)
						{
							// remove entries for dead objects
							eventEntries.RemoveAt(i);
						}
						else if (o == tgt && ee.TargetMethod == mi)
						{
							eventEntries.RemoveAt(i);
							break;
						}
					}
					else if (tgt == null && ee.TargetMethod == mi)
					{
						eventEntries.RemoveAt(i);
						break;
					}
				}
			}
		}

		public void Raise(object sender, EventArgs e)
		{
			var needToRemoveDeadEntries = false;
			// Handlers run over a copy, so a handler that adds or removes handlers does not
			// disturb this loop.
			var entries = eventEntries.ToArray();
			foreach (var entry in entries)
			{
				needToRemoveDeadEntries |= entry.Forwarder(entry.TargetReference, sender, e);
			}
			if (needToRemoveDeadEntries)
			{
				RemoveDeadEntries();
			}
		}

		#endregion
	}
}

/*
 * Pairs a plan attribute type, fixed once the object is constructed, with a value of any type that
 * can still be replaced; the value is untyped, so readers must cast it.
 */
using System;
using System.Diagnostics;


namespace Elvedex.SYRELIN.Data.Models.PlanAttributes
{
	[DebuggerDisplay("Type={Type}; Value={Value}")]
	public class SyrelinPlanAttributeInfo
	{
		public SyrelinPlanAttributeInfo(PlanAttributeType typeAttr, object value)
		{
			Type = typeAttr;
			Value = value;
		}

		public PlanAttributeType Type { get; private set; }
		public Object Value { get; set; }
	}
}

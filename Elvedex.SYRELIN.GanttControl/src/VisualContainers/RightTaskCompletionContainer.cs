/*
 * Changes only the color choice for the remaining-work segment: any progress strictly between 0
 * and 100 uses the out-of-date color instead of the base choice.
 */
using Elvedex.SYRELIN.GanttControl.Models;
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class RightTaskCompletionContainer : TaskCompletionContainer
	{
		public override Color Color
		{
			get
			{
				if (Progress > 0 && Progress < 100)
					return DefaultOutOfDateTaskColor;
				else
					return base.Color;
			}
		}
	}
}

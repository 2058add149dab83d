/*
 * A distinct subclass so the selector can give completed-part segments their own container type
 * identifier.
 */
using System.Windows.Controls;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class LeftTaskCompletionContainer : TaskCompletionContainer
	{
		public LeftTaskCompletionContainer()
			: base()
		{
		}
	}
}

/*
 * Cancellable event data for one activity; handlers use the Cancel flag inherited from
 * CancelEventArgs.
 */
using System.ComponentModel;
using MelleRa.Windows.Controls.Gantt.Model;
namespace MelleRa.Windows.Controls.Gantt
{
	public class CancellableActivityEventArgs: CancelEventArgs
	{
		public IActivity Activity { get; private set; }
		public CancellableActivityEventArgs(IActivity act)
		{
			Activity = act;
		}
	}
}

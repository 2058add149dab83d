/*
 * A marker container whose IsTimeBlocked mirrors the data item's end-time correction block; the
 * base DataItem setter calls InitFlag to copy it.
 */
using System.Windows.Controls;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class EndTimeBlockedForCorrectionContainer : BaseTimeBlockedForCorrectionContainer
	{
		protected override void InitFlag(ITimeBlockedForCorrection info)
		{
			IsTimeBlocked = info.IsEndTimeBlockedForCorrection;
		}
	}
}

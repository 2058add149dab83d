/*
 * Serializable task types with explicit values 0 to 2, so stored numbers keep their meaning.
 */
using System;

namespace Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
	[Serializable]
	public enum ProjectTaskType
	{
		FixedUnits = 0,
		FixedDuration = 1,
		FixedWork = 2
	}
}

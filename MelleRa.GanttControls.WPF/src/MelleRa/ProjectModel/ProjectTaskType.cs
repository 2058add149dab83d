using System;

namespace MelleRa.ProjectModel
{
    /// <summary>
    /// Kinds of task; the values are those of the MS Project XML Type field.
    /// </summary>
    [Serializable]
    public enum ProjectTaskType
    {
        FixedUnits = 0,
        FixedDuration = 1,
        FixedWork = 2
    }
}

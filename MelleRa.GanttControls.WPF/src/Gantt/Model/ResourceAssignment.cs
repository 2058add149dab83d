namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// An assignment of an IGanttResource to an IActivity.
    /// </summary>
    public class ResourceAssignment
    {
        /// <summary>
        /// Gets the IGanttResource for this assignment.
        /// </summary>
        public IGanttResource Resource
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the allocation units.
        /// </summary>
        /// <remarks><para>As a percentage, for example 50% is 50, 200% is 200. This allows for larger or smaller unit teams.</para></remarks>
        public double AllocationUnits
        {
            get;
            private set;
        }

        /// <summary>
        /// Constructs a ResourceAssignment.
        /// </summary>
        /// <param name="resource">The IGanttResource that is to be assigned.</param>
        public ResourceAssignment(IGanttResource resource) : this(resource, 100) { }

        /// <summary>
        /// Constructs a ResourceAssignment.
        /// </summary>
        /// <param name="resource">The IGanttResource that is to be assigned.</param>
        /// <param name="allocUnits">The allocation units to use.</param>
        public ResourceAssignment(IGanttResource resource, double allocUnits)
        {
            Resource = resource;
            // Allocation is capped at 100000, which is 1000 times a full unit. There is no lower
            // bound, so zero or negative values are kept.
            AllocationUnits = (allocUnits < 100000) ? allocUnits : 100000;
        }
    }
}

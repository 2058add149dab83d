using System;

namespace Elvedex.SYRELIN.ManagementService.Foundation
{
    /// <summary>
    /// A planned activity's time span; the plan's dependencies watch its Start and End by name.
    /// </summary>
    public class Activity
    {
        public DateTime Start { get; set; }

        public DateTime End { get; set; }
    }
}

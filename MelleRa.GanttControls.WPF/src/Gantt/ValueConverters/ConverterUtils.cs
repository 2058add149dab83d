/*
 * Turns a task's resource assignments into comma-separated text and parses such text back. Each
 * entry is a resource ID or name, optionally followed by an allocation in brackets such as
 * "[50%]". Parsing looks each entry up first as a key in the GanttResourcesCollection and then by
 * name. Both methods that write into an assignment list first build a fresh, de-duplicated
 * collection, and they replace the target's contents only when IsContentEqual finds a difference.
 */
using System.Collections.Generic;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt.Model;
using System;

namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
	/// <summary>
	/// Common utility functions for some value converters
	/// </summary>
	public class ConverterUtils
	{
        /// <summary>
        /// Returns a resource name text for the given resource infos.
        /// </summary>
		public static string GetResourcesText(IList<ResourceAssignment> assignments, bool idOrName, bool round)
		{
            // Example: R1 at 100 and R2 at 33.3 with round set give "R1,R2 [33%]". The trailing
            // space left by an empty allocation text is trimmed before each comma, and an empty
            // list gives an empty string.
            string sb = string.Empty;
            foreach (ResourceAssignment resource in assignments)
            {
                string id = idOrName ? resource.Resource.ResourceID : resource.Resource.ResourceName;
                sb += string.Format("{0} {1}", id, AllocationUnitText(resource,round));
                sb = sb.TrimEnd();
                sb += ",";
            }
            return sb.TrimEnd(',');
		}

		/// <summary>
		/// Keeps the order of the assignments and any repeated resources.
		/// </summary>
		internal static IList<IGanttResource> GetAssignedResourceInstances(IList<ResourceAssignment> assignments)
		{
			IList<IGanttResource> set = new List<IGanttResource>();
			foreach (ResourceAssignment resource in assignments)
			{
				set.Add(resource.Resource);
			}
			return set;
		}

        private static string AllocationUnitText(ResourceAssignment assgn, bool round)
        {
			// only show allocation info if isn't the default 100.00

			if (assgn.AllocationUnits == 100.00)
			{
				return string.Empty;
			}

            // "F0" rounds to a whole percent and "G" keeps the general form. The English culture
            // fixes the decimal point to match the format ParseAllocUnitsString reads.
            string units = round ? "F0" : "G";
            return string.Format("[{0}%]", assgn.AllocationUnits.ToString(units,GanttBase.EnglishCulture.NumberFormat));
        }

        /// <summary>
        /// Returns each non-empty entry that matches no resource by key or by name, in text order,
        /// repeated if it appears more than once. Empty entries, such as one between two adjacent
        /// commas, are skipped.
        /// </summary>
        internal static List<string> GetMissingResourceKeys(string resourceText,
                                                          GanttResourcesCollection ganttResources)
        {
            var result = new List<string>();

            if (!string.IsNullOrEmpty(resourceText))
            {
                var rscIds = resourceText.Split(',');

                foreach (var rscText in rscIds)
                {
                    string txt = rscText;
                    if (txt.IndexOf('[') != -1)
                    {
                        string uAlloc = rscText.Substring(rscText.IndexOf('['));
                        ParseAllocUnitsString(uAlloc);
                        txt = rscText.Substring(0, txt.IndexOf('['));
                    }

                    txt = txt.Trim();
                    IGanttResource rsc = ganttResources[txt];
                    if (rsc == null)
                    {
                        rsc = ganttResources.GetResourceByName(txt.Trim());
                    }
                    if (rsc == null && txt.Length > 0)
                    {
                        result.Add(txt);
                    }
                }
            }

            return result;
        }

        public static void ConvertResourceTextToAssignments(string resourceText, 
                                                            GanttResourcesCollection ganttResources,
                                                            IList<ResourceAssignment> assignments)
        {
            ResourceAssignmentCollection tempAssignments = new ResourceAssignmentCollection(null);

            if (!string.IsNullOrEmpty(resourceText))
            {
                var rscIds = resourceText.Split(',');

                foreach (var rscText in rscIds)
                {
                    string txt = rscText;
                    double allocUnits = 100.00;
                    if (txt.IndexOf('[') != -1)
                    {
                        string uAlloc = rscText.Substring(rscText.IndexOf('['));
                        allocUnits = ParseAllocUnitsString(uAlloc);
                        txt = rscText.Substring(0, txt.IndexOf('['));
                    }

                    IGanttResource rsc = ganttResources[txt.Trim()];
                    if (rsc == null)
                    {
                        rsc = ganttResources.GetResourceByName(txt.Trim());
                    }
                    // Unknown entries are dropped, and when a resource appears twice, only the
                    // first entry and its allocation are kept.
                    if (rsc != null && !tempAssignments.ContainsResource(rsc))
                    {
                        tempAssignments.Add(new ResourceAssignment(rsc, allocUnits));
                    }
                }
            }
            
            // When the parsed result matches, the list is left untouched instead of being cleared
            // and refilled with the same assignments.
            if (IsContentEqual(tempAssignments, assignments) == false)
            {
                assignments.Clear();
                foreach (var assignment in tempAssignments)
                {
                    assignments.Add(assignment);
                }
            }
        }

        internal static void ConvertSelectedResourcesToAssignments(System.Collections.IEnumerable selectedResources,
                                                         IList<ResourceAssignment> assignments)
        {
			var assgms = new ResourceAssignmentCollection(null);
            // Each selected item is cast to IGanttResource and given a ResourceAssignment built
            // with the one-argument constructor; repeats are skipped.
            foreach (IGanttResource resource in selectedResources)
            {
                if (!assgms.ContainsResource(resource))
                {
                    assgms.Add(new ResourceAssignment(resource));
                }
            }

            if (IsContentEqual(assgms, assignments) == false)
            {
                using (new MelleRa.Windows.Controls.Gantt.Utils.DelayUpdates()) 
				{
                    assignments.Clear();
                    foreach (var assignment in assgms)
                    {
                        assignments.Add(assignment);
                    }
                }
            }
        }

        /// <summary>
        /// Compares position by position, using reference equality on resources, so the same
        /// assignments in a different order count as different.
        /// </summary>
        private static bool IsContentEqual(IList<ResourceAssignment> left, IList<ResourceAssignment> right)
        {
            if (left.Count != right.Count)
            {
                return false;
            }

            for (int i = 0; i < left.Count; i++)
            {
                if (left[i].Resource != right[i].Resource || left[i].AllocationUnits != right[i].AllocationUnits)
                {
                    return false;
                }
            }
            return true;
        }

        public static double ParseAllocUnitsString(string allocUnits)
        {
            // Strips spaces, brackets and percent signs from both ends, so "[ 50.5% ]" parses as
            // 50.5 in the English number format.
            allocUnits = allocUnits.Trim(new char[] {' ', '[', ']', '%'});
            double result = 100.00;
            double.TryParse(allocUnits, NumberStyles.Number, GanttBase.EnglishCulture.NumberFormat, out result);
            return result;
        }
    }
}

/*
 * Translates between resource assignments and the comma-separated text shown for them, such as
 * "Crane,Welder [50%]". Text is split on commas. ParseAllocUnitsString reads each piece's
 * bracketed percentage, and the piece is then looked up in the Gantt resource collection, first as
 * an ID and then as a name. ConvertResourceTextToAssignments and
 * ConvertSelectedResourcesToAssignments build a fresh list first, compare it with the target
 * through IsContentEqual, and clear and refill the target only when the two differ.
 * GetMissingResourceKeys runs the same parsing to report which pieces match no resource.
 */
namespace Elvedex.SYRELIN.GanttControl.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;

    using MelleRa.Windows.Controls.Gantt;
    using MelleRa.Windows.Controls.Gantt.Model;
    using MelleRa.Windows.Controls.Gantt.Utils;

    using Elvedex.SYRELIN.Data.Models.Shedule;
    using Elvedex.SYRELIN.GanttControl.Interfaces;
    using Elvedex.SYRELIN.GanttControl.Models;

    using ResourceAssignmentCollection = Elvedex.SYRELIN.GanttControl.Models.ResourceAssignmentCollection;

    public class ConverterUtils
    {
        #region Public Methods and Operators

        /// <summary>
        /// Each assignment becomes its ID (idOrName true) or its name, followed by its percentage
        /// text, with trailing space trimmed and a comma appended; the final comma is removed at
        /// the end. Example: A at 100 and B at 50 give "A", then "A,", then "A,B [50%],", and
        /// finally "A,B [50%]". An empty list yields an empty string.
        /// </summary>
        public static string GetResourcesText(IList<ResourceAssignment> assignments, bool idOrName, bool round)
        {
            string result = string.Empty;
            foreach (ResourceAssignment assgn in assignments)
            {
                string res = idOrName ? assgn.Resource.ResourceID : assgn.Resource.ResourceName;
                result += string.Format("{0} {1}", res, AllocationUnitText(assgn, round));
                // Trimming here drops the space the format leaves when AllocationUnitText returns
                // empty for a full allocation.
                result = result.TrimEnd();
                result += ",";
            }

            return result.TrimEnd(',');
        }

        #endregion

        internal static IList<IGanttResource> GetAssignedResourceInstances(IList<ResourceAssignment> assignments)
        {
            IList<IGanttResource> results = new List<IGanttResource>();

            foreach (ResourceAssignment assgn in assignments)
            {
                results.Add(assgn.Resource);
            }

            return results;
        }

        /// <summary>
        /// A 100 percent allocation gets no text, so it round-trips as a bare name. Other values
        /// are bracketed in English number format, and round selects F0: 12.4 gives "[12%]" with
        /// round and "[12.4%]" with G.
        /// </summary>
        private static string AllocationUnitText(ResourceAssignment assgn, bool round)
        {
            if (assgn.AllocationUnits == 100)
            {
                return string.Empty;
            }
            string format = round ? "F0" : "G";
            return string.Format("[{0}%]", assgn.AllocationUnits.ToString(format, GanttBase.EnglishCulture.NumberFormat));
        }

        /// <summary>
        /// Returns, in text order, each non-empty piece that matches neither a resource ID nor a
        /// resource name, after its bracketed part and outer spaces are removed. The length check
        /// skips empty pieces, as in "A,,B" or a trailing comma. Null or empty text gives an empty
        /// list.
        /// </summary>
        internal static List<string> GetMissingResourceKeys(string resourceText, GanttResourcesCollection ganttResources)
        {
            var result = new List<string>();

            if (!string.IsNullOrEmpty(resourceText))
            {
                foreach (string resName in resourceText.Split(','))
                {
                    var res = resName;

                    // Disregard any allocation units that might have been put in the name, will deal with them later
                    if (res.IndexOf('[') != -1)
                    {
                        ParseAllocUnitsString(res.Substring(resName.IndexOf('[')));
                        // Everything from the first '[' on is cut off, so "Crane [50%]" becomes
                        // "Crane " before the trim.
                        res = resName.Substring(0, res.IndexOf('['));
                    }

                    // Trim the remaining heading and trailing spaces
                    res = res.Trim();
                    IGanttResource resource = ganttResources[res];

                    if (resource == null)
                    {
                        resource = ganttResources.GetResourceByName(res.Trim());
                    }

                    // We made it through without finding anything, oh my!
                    if (resource == null && res.Length > 0)
                    {
                        result.Add(res);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rebuilds assignments from resource text. Pieces that match no resource by ID or name are
        /// dropped, and a resource already in the new list is not added again, so "A,A [50%]" keeps
        /// only the first A at 100. When the activity has a data source, each match is replaced by
        /// a SimpleGanttResource with the same ID and name and a schedule built from the data
        /// source's plan schedule and resource. Otherwise the found resource itself is assigned.
        /// </summary>
        public static void ConvertResourceTextToAssignments(
            DataBoundPlanActivity planActivity,
            string resourceText,
             GanttResourcesCollection ganttResources,
       IList<ResourceAssignment> assignments)
        {
            var transAssgn = new ResourceAssignmentCollection(null);

            if (!string.IsNullOrEmpty(resourceText))
            {
                foreach (string resName in resourceText.Split(','))
                {
                    var res = resName;
                    // A piece without brackets is assigned at 100 percent.
                    double allocUnits = 100;

                    // Strip off any allocation units that might have been included
                    if (res.IndexOf('[') != -1)
                    {
                        // Convert it into a number
                        allocUnits = ParseAllocUnitsString(res.Substring(resName.IndexOf('[')));

                        // Strip off anything after the '[' character
                        res = resName.Substring(0, res.IndexOf('['));
                    }

                    // Trim the remaining heading and trailing spaces

                    // First attempt to use it as the ID
                    IGanttResource resource = ganttResources[res.Trim()];

                    // Then attempt to use it as the name
                    if (resource == null)
                    {
                        resource = ganttResources.GetResourceByName(res.Trim());
                    }
                    if (resource != null && !transAssgn.ContainsResource(resource))
                    {
                        if (planActivity?.DataSource != null)
                        {
                            WorkShedule workShedule = new WorkShedule()
                                                          {
                                                              PlanShedule = planActivity.DataSource.Calendare?.PlanShedule, 
                                                              Resource = planActivity.DataSource.Resource
                                                          };

                            var resSched = new SimpleGanttResource()
                                               {
                                                   ResourceID = resource.ResourceID,
                                                   ResourceName = resource.ResourceName,
                                                   Schedule = workShedule.Schedule
                                               };

                            transAssgn.Add(new ResourceAssignment(resSched, allocUnits));
                        }
                        else
                        {
                            transAssgn.Add(new ResourceAssignment(resource, allocUnits));
                        }
                    }
                }
            }

            // We must check to see if we are going to fire an event here that is going to cause MAJOR problems.
            // If they are for all intents and purposes the same, don't do it.
            if (!IsContentEqual(transAssgn, assignments))
            {
                // The target is cleared and refilled in the new order only when IsContentEqual
                // reports a difference; otherwise it is left untouched.
                assignments.Clear();
                foreach (ResourceAssignment assgn in transAssgn)
                {
                    assignments.Add(assgn);
                }
            }
        }

        /// <summary>
        /// Builds assignments from a selection, skipping any resource already added; each
        /// assignment comes from the single-argument ResourceAssignment constructor. The loop casts
        /// every item to IGanttResource, so the selection must hold only such items.
        /// </summary>
        internal static void ConvertSelectedResourcesToAssignments(
            System.Collections.IEnumerable selectedResources,
            IList<ResourceAssignment> assignments)
        {
            var transAssgn = new ResourceAssignmentCollection(null);
            foreach (IGanttResource res in selectedResources)
            {
                if (!transAssgn.ContainsResource(res))
                {
                    transAssgn.Add(new ResourceAssignment(res));
                }
            }

            // We must check to see if we are going to fire an event here that is going to cause MAJOR problems.
            // If they are for all intents and purposes the same, don't do it.
            if (!IsContentEqual(transAssgn, assignments))
            {
                // The clear and refill run inside one DelayUpdates scope, which is disposed once
                // the last assignment has been added.
                using (new DelayUpdates())
                {
                    assignments.Clear();
                    foreach (ResourceAssignment assgn in transAssgn)
                    {
                        assignments.Add(assgn);
                    }
                }
            }
        }

        /// <summary>
        /// Lists are equal only with the same length and, position by position, the same resource
        /// reference and allocation units. Order matters, so [A,B] and [B,A] are unequal.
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

        /// <summary>
        /// Strips spaces, brackets and percent signs from both ends and parses the rest in English
        /// number format, so "[50%]" and " 50 % " both give 50 and "[12.5%]" gives 12.5. Text that
        /// does not parse leaves TryParse's out value of 0, and that 0 is returned.
        /// </summary>
        public static double ParseAllocUnitsString(string allocUnits)
        {
            allocUnits = allocUnits.Trim(new char[] { ' ', '[', ']', '%' });
            double result = 100;
            double.TryParse(allocUnits, NumberStyles.Number, GanttBase.EnglishCulture.NumberFormat, out result);
            return result;
        }
    }
}

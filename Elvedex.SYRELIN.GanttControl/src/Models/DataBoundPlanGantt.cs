/*
 * Builds and maintains a Gantt model from a flat, ordered list of bound plan objects. The
 * constructor applies scheduling settings, stores the caller's add and remove delegates, and calls
 * InitActivity, which wraps each resource, nests activities by each object's IndentLevel and then
 * creates dependencies from predecessor strings. The static IsBuildingModel flag is raised during
 * bulk changes (the initial build, indent, outdent) and reset in finally blocks, after which
 * summaries, WBS ids and sort order are refreshed. Predecessor strings such as "5SS+2" are parsed
 * by ProcessPredecessorString and rebuilt by ConstructPredecessorString, while adding or removing
 * activities is mirrored into the bound list through the delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Globalization;
using System.Windows;

using Telerik.Windows.Controls.GanttView;

using Elvedex.SYRELIN.Data.Models;

using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;

using Elvedex.SYRELIN.GanttControl.Interfaces;

using DependencyType = Telerik.Windows.Controls.GanttView.DependencyType;

namespace Elvedex.SYRELIN.GanttControl.Models
{
    using Elvedex.SYRELIN.GanttControl.Models.Addings;

    public sealed class DataBoundPlanGantt : BasePlanGantt
    {
        static DataBoundPlanGantt()
        {
            // IsBuildingModel is static, so one flag is shared by every instance of this class;
            // this only gives it its starting value.
            IsBuildingModel = false;
        }

        public DataBoundPlanGantt(IList<IPlanActivityBoundObject> boundColl, 
                                  DateTime projectStartDate, DateTime projectEndDate,
                                  IEnumerable<IPlanResource> resourcesList,
                                  MelleRa.GanttControls.HierarchicalModel.WorkTimeSchedule schedule,
                                  Models.Addings.ProvideDefaultWbsidHandler defaultWbsid,
                                  Action<IPlanActivityBoundObject> addBoundObjectToCollection,
                                  Action<IPlanActivityBoundObject> removeBoundObjectToCollection) : base(schedule)
        {
            // These switches are set before InitActivity runs, so the dependency pass during the
            // build already sees EnforceDependencyConstraints as true.
            ValidateDependencySetting        = true;
            EnforceDependencyConstraints     = true;
            AutoCalculateSummaryTaskTimes    = true;
            CanShiftInProgressTasks          = true;
            AdjustDurationOnAssignment       = true;

            // Stored delegates are the only way this class changes the caller's collection:
            // CreateNewActivity invokes the add delegate and RemoveChildActivitiesRecursively
            // invokes the remove delegate.
            this._addBoundObjectToCollection    += addBoundObjectToCollection;
            this._removeBoundObjectToCollection += removeBoundObjectToCollection;

            this.ScheduleFrom    = ScheduleFrom.ActivityStart;
            this.ProjectStartDate = projectStartDate;
            this.ProjectEndDate   = projectEndDate;

            // Must be assigned before InitActivity, which iterates it; ResourcesList is likewise
            // read there to fill GanttResources.
            this._boundColl  = boundColl;
            this.ResourcesList = resourcesList;

            this.ProvideDefaultWbsid += defaultWbsid;
            // Resource text on activities is converted through the handler below, which matches
            // names against GanttResources as filled in InitActivity.
            this.DataBoundActivities.ConvertResourceListFromResourceString += DataBoundGanttModel_ConvertResourceListFromResourceString;

            InitActivity();
        }

        private readonly IList<IPlanActivityBoundObject> _boundColl;
        private readonly Action<IPlanActivityBoundObject> _addBoundObjectToCollection;
        private readonly Action<IPlanActivityBoundObject> _removeBoundObjectToCollection;

        private IList<IPlanActivityBoundObject> BoundCollAsList => _boundColl;

        public IEnumerable<IPlanResource> ResourcesList { get; }
        public List<Resource> FilteredResources { get; set; }

        /// <summary>
        /// The cast holds because CreateActivitiesCollection is overridden below to return a
        /// DataBoundActivitiesCollection.
        /// </summary>
        public DataBoundActivitiesCollection DataBoundActivities => (DataBoundActivitiesCollection) Activities;

        public DateTime ProjectStartDate { get; set; }
        public DateTime ProjectEndDate { get; set; }

        public ScheduleFrom ScheduleFrom { get; set; }

        /// <summary>
        /// Walks the bound objects in order and places each by its indent: parentStack holds the
        /// ancestors of lastActivity and its count always equals currentIndent. Example with
        /// indents 0,1,2,1 for A,B,C,D: A goes top level; B becomes A's child (push A, depth 1); C
        /// becomes B's child (push B, depth 2); D has outdent 2-1=1, so B is popped and D is added
        /// under A at depth 1.
        /// </summary>
        private void InitActivity()
        {
            var toProcessDependency = new List<DataBoundPlanActivity>();
            var parentStack = new Stack<DataBoundPlanActivity>();

            DataBoundPlanActivity lastActivity = null;
            int currentIndent = 0;
            try
            {
                IsBuildingModel = true;

                // Build resource list
                GanttResources.Clear();
                if (ResourcesList != null)
                    foreach (IPlanResource resource in ResourcesList)
                        GanttResources.Add(new DataBoundPlanGanttResource(resource));

                // Build Model
                foreach (var obj in _boundColl)
                {
                    DataBoundPlanActivity currentObj = CreateNewDataBoundPlanActivity(obj);

                    // IndentLevel is resolved at runtime through dynamic, so the data source only
                    // needs a readable member of that name.
                    int indent = ((dynamic) currentObj.DataSource).IndentLevel;

                    if (indent < 0)
                        throw new NotSupportedException("Specified Indent is < 0 and not supported.");

                    // The first object goes to the top level even if its indent is above zero, and
                    // any indent of 0 resets the nesting.
                    if (indent == 0 || lastActivity == null)
                    {
                        if (currentObj.IsProjectActivity)
                            ProjectActivity = currentObj;

                        // Top level activity
                        Activities.Add(currentObj);
                        lastActivity = currentObj;
                        currentIndent = 0;
                        parentStack.Clear();
                    }
                    else if (indent > currentIndent)
                    {
                        // Child of previous activity
                        lastActivity.ChildActivities.Add(currentObj);
                        // A jump of several levels, such as from 0 to 3, still nests only one
                        // level deeper, because currentIndent rises by one.
                        parentStack.Push(lastActivity);
                        lastActivity = currentObj;
                        currentIndent++;
                    }
                    else
                    {
                        // Sibling/child of some previous parent
                        int outdent = currentIndent - indent;
                        // When indent equals currentIndent, outdent is 0 and nothing is popped, so
                        // the item becomes a sibling of lastActivity. Since this branch needs
                        // indent of at least 1, the stack still holds indent entries after popping
                        // and Peek has a parent to return.
                        for (int i = 1; i <= outdent; i++)
                            parentStack.Pop();

                        var parentActivity = parentStack.Peek();
                        parentActivity.ChildActivities.Add(currentObj);
                        lastActivity = currentObj;
                        currentIndent -= outdent;
                    }

                    // Runs only after the activity has been placed in the tree.
                    currentObj.TransferDataFromBoundToSelf();

                    // Dependencies are gathered here and processed after the loop, because a
                    // predecessor ID can refer to an activity later in the list, and the lookup by
                    // ID would not find it yet.
                    if (!string.IsNullOrEmpty(currentObj.PredecessorIndexString))
                        toProcessDependency.Add(currentObj);
                }

                // Process dependencies
                UpdateActivityDependencies(toProcessDependency);
            }
            finally
            {
                // Reset in finally so that a negative indent, which throws above, does not leave
                // the shared flag set.
                IsBuildingModel = false;
            }

            // Runs outside the try, so the tree is refreshed only when the build completed without
            // an exception.
            UpdateActivityTree();
        }

        /// <summary>
        /// With no argument, every activity whose predecessor string is not blank is processed.
        /// </summary>
        public void UpdateActivityDependencies(IEnumerable<IPlanActivity> dependentActivities = null)
        {
            if (dependentActivities == null)
                dependentActivities = AllActivities.Where(x => !string.IsNullOrWhiteSpace(x.PredecessorIndexString));

            foreach (IPlanActivity acty in dependentActivities)
                ProcessPredecessorsAndAddDependencies(acty as DataBoundPlanActivity);

            if (EnforceDependencyConstraints)
            {
                // Constraints are reapplied over the whole dependency set in the order
                // OrderedDependencyList gives, not only over the activities passed in.
                var list = new OrderedDependencyList(Dependencies);
                foreach (var dependency in list)
                    ApplyDependencyConstraints(dependency as IPlanActivity);
            }
        }

        /// <summary>
        /// Summaries are refreshed first, then child WBS ids, then sort numbers counted from 1
        /// through the project activity; with no ProjectActivity the sort order is left unchanged.
        /// </summary>
        public void UpdateActivityTree()
        {
            UpdateSummaryActivities();
            Activities.UpdateChildWbsiDs();

            int order = 1;
            (ProjectActivity as BasePlanActivity)?.UpdateSortOrder(ref order);
        }

        public void UpdateSummaryActivities()
        {
            foreach (var acty in AllActivities)
            {
                if (acty.IsSummary)
                    acty.ChildActivities.TotalUpdate();
            }
        }

        public void ApplyDependencyConstraints(IPlanActivity activity)
        {
            // Each dependency that has this activity as successor re-checks the activity order
            // against its predecessor.
            var predecessors = Dependencies.GetPredecessors(activity);
            foreach (var dependency in predecessors)
                dependency.EnsureActivityOrder();
        }

        public static bool IsBuildingModel { get; set; }

        private DataBoundPlanActivity CreateNewDataBoundPlanActivity(IPlanActivityBoundObject boundObj)
        {
            return new DataBoundPlanActivity(this, boundObj);
        }

        /// <summary>
        /// Works in both directions: with ConvertBack it writes text from the assignments;
        /// otherwise it clears the assignments and rebuilds them from the text against
        /// GanttResources.
        /// </summary>
        private void DataBoundGanttModel_ConvertResourceListFromResourceString(object source, ConvertResourceListFromResourceStringEventArgs args)
        {
            if (args.ConvertBack)
            {
                args.ResourceText = Tools.ConverterUtils.GetResourcesText(args.Assignments, true, false);
            }
            else
            {
                args.Assignments.Clear();
                Tools.ConverterUtils.ConvertResourceTextToAssignments(source as DataBoundPlanActivity, args.ResourceText, GanttResources, args.Assignments);
            }
        }

        private void ProcessPredecessorsAndAddDependencies(DataBoundPlanActivity newActivity)
        {
            if (string.IsNullOrEmpty(newActivity?.PredecessorIndexString))
                return;

            // split predecessor string
            int[] predIDs;
            DependencyType[] depTypes;
            TimeSpan[] lags;
            string error;

            // The parse error text is ignored here; entries that parsed are still used and the
            // rest are left out.
            ProcessPredecessorString(newActivity.PredecessorIndexString, LagStringUnitsInHours, out predIDs, out depTypes, out lags, out error);
            // The flag stays set only while the dependencies from the string are being created,
            // and it is cleared before the string is rebuilt below.
            newActivity.ProcessingPredString = true;

            for (int i = 0; i < predIDs.Length; i++)
            {
                // IDs that match no activity are skipped without error; ValidatePredecessorString
                // is where such IDs are reported.
                var predecessor = this[predIDs[i]];
                if (predecessor != null)
                    CreateNewDependencyInternal(predecessor, newActivity, depTypes[i], lags[i], true);
            }

            newActivity.ProcessingPredString = false;

            newActivity.UpdatePredecessorString();
        }

        /// <summary>
        /// Returns true for empty input, false with the parser's message for malformed input, and
        /// false when an ID does not resolve. For example, "3,99" with no activity 99 gives "99 is
        /// not a valid Activity ID".
        /// </summary>
        public bool ValidatePredecessorString(string predIndexString, IPlanActivity editedActivity, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (string.IsNullOrEmpty(predIndexString))
                return true;

            int[] predIDs;
            DependencyType[] depTypes;
            TimeSpan[] lags;

            ProcessPredecessorString(predIndexString, LagStringUnitsInHours, out predIDs, out depTypes, out lags, out errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
                return false;

            for (int i = 0; i < predIDs.Length; i++)
            {
                // Check for validity of the Predecessors
                if (this[predIDs[i]] == null)
                {
                    errorMessage = predIDs[i] + " is not a valid Activity ID";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses comma-separated entries of the form ID[type][+lag|-lag]. Example "5SS+2" with
        /// lagStringUnitsInHours 8: the split on '+' gives "5SS" and "2", type SS, ID 5, and a lag
        /// of 2*8=16 hours. Errors are appended to errorMessage without separators and never
        /// thrown, and entries with a bad ID are dropped. The three output arrays have the same
        /// length and are aligned by index.
        /// </summary>
        public static void ProcessPredecessorString(string predString,
                                                    double lagStringUnitsInHours,
                                                    out int[] predIDs,
                                                    out DependencyType[] depTypes,
                                                    out TimeSpan[] lags,
                                                    out string errorMessage)
        {
            errorMessage = string.Empty;

            IList<int> lPredIDs = new List<int>();
            IList<DependencyType> lDepTypes = new List<DependencyType>();
            IList<TimeSpan> lLags = new List<TimeSpan>();

            if (!string.IsNullOrEmpty(predString))
            {
                var depStrings = predString.Split(new[] { ',' });
                foreach (var d in depStrings)
                {
                    string ds = d.Trim();
                    if (ds.Length == 0)
                        continue;

                    string[] delimitted = null;
                    bool isPlus = true;
                    // A '-' anywhere in the entry switches the split to '-' and makes the lag
                    // negative, so "4-1" yields ID 4 and a lag of minus one unit.
                    if (ds.Contains('-'))
                    {
                        delimitted = ds.Split(new[] { '-' });
                        isPlus = false;
                    }
                    else delimitted = ds.Split(new[] { '+' });

                    int predInd = -1;
                    DependencyType forDT = DependencyType.FinishStart;
                    TimeSpan span = TimeSpan.Zero;
                    var pred = delimitted[0].Trim();

                    // A plain number such as "10" is a finish-to-start link with zero lag.
                    if (!int.TryParse(pred, out predInd))
                    {
                        // Catches one-character and empty IDs, for example "+2", whose part before
                        // '+' is empty.
                        if (pred.Length < 2)
                        {
                            errorMessage += $"Unexpected string encountered: {pred}. (Valid examples: 10, 10SS, 5FS, etc.)";
                            continue;
                        }
                        else
                        {
                            predInd = -1;

                            // The last two characters are taken as the type: "10SS" gives "SS" and
                            // "10".
                            var depType = pred.Substring(pred.Length - 2, 2);
                            pred = pred.Substring(0, pred.Length - 2);

                            if (!int.TryParse(pred, out predInd))
                            {
                                predInd = -1;
                                errorMessage += pred + " is not a valid ID (number).";
                            }

                            // An unknown type falls back to FinishStart, and it is reported only
                            // when the ID itself was valid.
                            bool valid = TryParse(depType, out forDT);
                            if (predInd != -1 && !valid)
                                errorMessage += depType + " is not a valid Dependency Type";
                        }
                    }

                    if (predInd != -1)    // set in the try above.
                    {
                        if (delimitted.Length > 1)
                        {
                            double lag;
                            // Invariant culture means '.' is the decimal point. On a parse
                            // failure, lag stays 0, so the entry is kept with zero lag and an
                            // error is added.
                            if (!double.TryParse(delimitted[1].Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out lag))
                                errorMessage += delimitted[1].Trim() + " is not a valid lag string. Specify a valid number.";

                            span = TimeSpan.FromHours(lag * lagStringUnitsInHours);
                            if (!isPlus) span = -span;
                        }

                        // Only the first entry for an ID is kept, so "3,3SS" yields a single
                        // FinishStart link to 3.
                        if (lPredIDs.IndexOf(predInd) == -1)
                        {
                            lPredIDs.Add(predInd);
                            lDepTypes.Add(forDT);
                            lLags.Add(span);
                        }
                    }
                }
            }

            predIDs = new int[lPredIDs.Count];
            lPredIDs.CopyTo(predIDs, 0);

            depTypes = new DependencyType[lDepTypes.Count];
            lDepTypes.CopyTo(depTypes, 0);

            lags = new TimeSpan[lLags.Count];
            lLags.CopyTo(lags, 0);
        }

        /// <summary>
        /// This is the reverse of ProcessPredecessorString. FinishStart adds no suffix and zero lag
        /// adds no lag part. Example: FromActivity Id 5, StartStart, lag 16 hours, units 8 gives
        /// "5SS+2". Entries are joined by commas, and null input gives an empty string.
        /// </summary>
        internal static string ConstructPredecessorString(IList<IPlanActivityDependency> dependencies,
                                                          double lagStringUnitsInHours)
        {
            string depString = string.Empty;

            if (dependencies != null)
            {
                foreach (IPlanActivityDependency dep in dependencies)
                {
                    string activityIDStr = dep.FromActivity.Id.ToString();

                    switch (dep.Type)
                    {
                        case DependencyType.FinishFinish:
                            activityIDStr += "FF";
                            break;

                        case DependencyType.StartFinish:
                            activityIDStr += "SF";
                            break;

                        case DependencyType.StartStart:
                            activityIDStr += "SS";
                            break;

                        default:
                            break; // default FinishStart
                    }

                    if (dep.Lag > TimeSpan.Zero)
                    {
                        activityIDStr += "+" + (dep.Lag.TotalHours / lagStringUnitsInHours).ToString(CultureInfo.InvariantCulture);
                    }
                    else if (dep.Lag < TimeSpan.Zero)
                    {
                        // The quotient is negative, so it is negated to print a positive number
                        // after the '-' sign.
                        activityIDStr += "-" + (-(dep.Lag.TotalHours / lagStringUnitsInHours)).ToString(CultureInfo.InvariantCulture);
                    }

                    depString += activityIDStr;
                    depString += ",";
                }

                depString = depString.TrimEnd(new[] { ',' });
            }

            return depString;
        }

        private static bool TryParse(string depType, out DependencyType matchingType)
        {
            // Lowercasing makes the match case-insensitive, so "Ss" and "SS" both parse as
            // StartStart.
            depType = depType.ToLower();
            switch (depType)
            {
                case "ss":
                    matchingType = DependencyType.StartStart;
                    return true;

                case "sf":
                    matchingType = DependencyType.StartFinish;
                    return true;

                case "fs":
                    matchingType = DependencyType.FinishStart;
                    return true;

                case "ff":
                    matchingType = DependencyType.FinishFinish;
                    return true;

                default:
                    matchingType = DependencyType.FinishStart;
                    break;
            }

            return false;
        }

        protected override ActivitiesCollection CreateActivitiesCollection()
        {
            return new DataBoundActivitiesCollection(null, this);
        }

        private int GetIndent(object boundObject, string path)
        {
            return boundObject.GetValue<int>(path, new StringToIntConverter());
        }

        /// <summary>
        /// This overload always asks for the bound object to be added to the bound list.
        /// </summary>
        public override IPlanActivity CreateNewActivity(IPlanActivityBoundObject boundObject)
        {
            return CreateNewActivity(boundObject, true);
        }

        /// <summary>
        /// Dependencies are cleared before the activity and its descendants leave the tree, and the
        /// removal event is raised last.
        /// </summary>
        public override void RemoveActivity(IPlanActivity activity)
        {
            RecursivelyClearDependencies(activity);
            RemoveChildActivitiesRecursively(activity);
            OnActivityRemoved(new ActivityEventArgs(activity));
        }

        /// <summary>
        /// Removes children depth-first. ToList copies the children because the collection is
        /// modified while looping. Every removed activity's bound object goes to the remove
        /// delegate. The exception is thrown after the tree removal when the list is null or the
        /// activity has no IPlanActivityBoundObject source.
        /// </summary>
        private void RemoveChildActivitiesRecursively(IPlanActivity activity)
        {
            if (activity.IsSummary)
            {
                foreach (var acty in activity.ChildActivities.ToList())
                    RemoveChildActivitiesRecursively(acty);
            }

            var parentActivity = activity.Parent;
            if (parentActivity != null)
                parentActivity.ChildActivities.Remove(activity);
            else
                Activities.Remove(activity);

            if (BoundCollAsList != null)
            {
                var boundObj = (activity as DataBoundPlanActivity)?.DataSource as IPlanActivityBoundObject;
                if (boundObj != null)
                {
                    _removeBoundObjectToCollection?.Invoke(boundObj);
                    return;
                }
            }

            throw new NotSupportedException("The bound ItemsSource should be of type IList to be able to remove the item from it.");
        }

        /// <summary>
        /// The bound-list check comes first, so a missing list throws before any activity is
        /// created. A new activity goes under ProjectActivity when one exists and otherwise at the
        /// top level; its data is copied, the added event is raised, and then its predecessors are
        /// linked.
        /// </summary>
        public override IPlanActivity CreateNewActivity(IPlanActivityBoundObject boundObject, bool addToBoundList)
        {
            if (addToBoundList)
            {
                if (BoundCollAsList != null)
                    _addBoundObjectToCollection?.Invoke(boundObject);
                else
                    throw new NotSupportedException("The bound ItemsSource should be of type IList to be able to add the new item into it.");
            }

            var activity = CreateNewDataBoundPlanActivity(boundObject);
            var collection = ProjectActivity == null ? Activities : ProjectActivity.ChildActivities;
            
            collection.Add(activity);
            activity.TransferDataFromBoundToSelf();

            OnNewActivityAdded(new NewActivityAddedEventArgs(activity, null, -1));

            ProcessPredecessorsAndAddDependencies(activity);

            return activity;
        }

        /// <summary>
        /// The activity is first placed by CreateNewActivity and then moved to the requested parent
        /// and index.
        /// </summary>
        public IPlanActivity InsertNewItemInParent(IPlanActivityBoundObject optionalArgument, IPlanActivity parentActivity,
                                                    int childIndex, bool addToList)
        {
            var newActivity = CreateNewActivity(optionalArgument, addToList);
            MoveActivity(newActivity, parentActivity, childIndex);
            return newActivity;
        }

        /// <summary>
        /// The activity is detached and re-added under parentActivity, under ProjectActivity when
        /// parentActivity is null, or at the top level when neither exists. A negative newIndex
        /// appends at the end.
        /// </summary>
        public void MoveActivity(IPlanActivity activity, IPlanActivity parentActivity, int newIndex)
        {
            if (activity.Parent == null)
                Activities.Remove(activity);
            else
                activity.Parent.ChildActivities.Remove(activity);

            var addHere = (parentActivity ?? ProjectActivity)?.ChildActivities;
            addHere = addHere ?? Activities;

            ExpandActivity(parentActivity);

            if (newIndex < 0)
                addHere.Add(activity);
            else
                addHere.Insert(newIndex, activity);
        }

        public override IPlanActivityDependency CreateNewDependency(IPlanActivity from, IPlanActivity to, DependencyType type, TimeSpan lag)
        {
            var dep = base.CreateNewDependency(from, to, type, lag);
            // The target activity is told about its new incoming dependency after the base class
            // has created it.
            to.OnAddedPredecessorDependency(dep);

            return dep;
        }

        public override void IndentActivities(IEnumerable<IPlanActivity> activities)
        {
            // The activities are materialized once because the list is passed both to the base
            // call and to the dependency update.
            var activityList = activities as IList<IPlanActivity> ?? activities.ToList();

            try
            {
                IsBuildingModel = true;
                base.IndentActivities(activityList);
            }
            finally
            {
                IsBuildingModel = false;
                // The tree is refreshed in finally, so summaries and numbering are rebuilt even if
                // the base indent throws; dependencies are updated only for the activities that
                // were moved.
                UpdateActivityTree();
            }

            UpdateActivityDependencies(activityList);
        }

        public override void OutdentActivities(IEnumerable<IPlanActivity> activities)
        {
            var activityList = activities as IList<IPlanActivity> ?? activities.ToList();

            try
            {
                IsBuildingModel = true;
                base.OutdentActivities(activityList);
            }
            finally
            {
                IsBuildingModel = false;
                // Same sequence as IndentActivities: the flag is raised, the tree is refreshed in
                // finally, and the moved activities' dependencies are updated afterwards.
                UpdateActivityTree();
            }

            UpdateActivityDependencies(activityList);
        }
    }
}

/*
 * Builds a Gantt model from a flat bound collection. Each item's indent level decides where it
 * sits in the activity hierarchy, and predecessor strings such as "5SS+2" become dependencies
 * between activities. Construction runs in two passes. The first pass loads resources, creates the
 * activities, nests them and recalculates the durations of parent activities. The second pass
 * parses every predecessor string, so that references to rows further down the list can resolve,
 * and can then enforce dependency ordering. DataBoundActivitiesCollection keeps an ID-to-activity
 * index that the model and the predecessor lookups can use. It also forwards resource-text
 * conversion requests from activities to the model's converter handler.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Represents a Model of the hierarchical activity schedule bound to an IEnumerable. 
    /// This is a specialized verion of the BaseGanttModel that helps bind to an IEnumerable.
    /// </summary>
    public class DataBoundGanttModel : Model.BaseGanttModel
    {
        #region Private Members

        /// <summary>
        /// Source of the activity rows. New activities can be appended to it only when it also
        /// implements IList.
        /// </summary>
        private IEnumerable _boundColl = null;
        /// <summary>
        /// Items wrapped as DataBoundGanttResource during construction. Null means no resources are
        /// loaded.
        /// </summary>
        private IEnumerable _resList = null;
        /// <summary>
        /// Optional converter between resource text and assignments. When null, the ConverterUtils
        /// defaults are used in both directions.
        /// </summary>
        private System.Windows.Data.IValueConverter _resAssgnStringConverter = null;

        #endregion

        #region Bindings

        /// <summary>
        /// These bindings are captured once in the constructor and handed to every
        /// DataBoundActivity that CreateNewDataBoundActivity builds, so all activities read and
        /// write the same paths on their bound items.
        /// </summary>
        protected System.Windows.Data.Binding IDBinding { get; private set; }
        protected System.Windows.Data.Binding NameBinding { get; private set; }
        protected System.Windows.Data.Binding SortOrderBinding { get; private set; }
        protected System.Windows.Data.Binding IndentLevelBinding { get; private set; }
        protected System.Windows.Data.Binding StartTimeBinding { get; private set; }
        protected System.Windows.Data.Binding PrefStartTimeBinding { get; private set; }
        protected System.Windows.Data.Binding EffortBinding { get; private set; }
        protected System.Windows.Data.Binding EndTimeBinding { get; private set; }
        protected System.Windows.Data.Binding PredecessorBinding { get; private set; }
        protected System.Windows.Data.Binding ProgressPercentBinding { get; private set; }
        protected System.Windows.Data.Binding ScheduleBinding { get; private set; }
        protected System.Windows.Data.Binding DescBinding { get; private set; }
        protected System.Windows.Data.Binding ResourceNameBinding { get; private set; }
        protected System.Windows.Data.Binding ResourceScheduleBinding { get; private set; }
        protected System.Windows.Data.Binding ResourceIDBinding { get; private set; }
        protected System.Windows.Data.Binding AssignedResourcesBinding { get; private set; }
        protected System.Windows.Data.Binding WBSIDBinding { get; private set; }
        protected System.Windows.Data.Binding IsReadOnlyBinding { get; private set; }
        protected System.Windows.Data.Binding IsStartTimeBlockedForCorrectionBinding { get; private set; }
        protected System.Windows.Data.Binding IsEndTimeBlockedForCorrectionBinding { get; private set; }
        protected System.Windows.Data.Binding DurationBinding { get; private set; }

        #endregion

        private IList BoundCollAsList
        {
            // Null when the bound source is only an IEnumerable; CreateNewActivity checks for this
            // before adding items.
            get { return _boundColl as IList; }
        }

        public DataBoundActivitiesCollection DataBoundActivities
        {
            // The cast holds because CreateActivitiesCollection is overridden to create a
            // DataBoundActivitiesCollection as the root collection.
            get { return (DataBoundActivitiesCollection)this.Activities; }
        }

        public DateTime ProjectStartDate { get; set; }
        public DateTime ProjectEndDate { get; set; }
        public ScheduleFrom ScheduleFrom { get; set; }

        static DataBoundGanttModel()
        {
            // IsBuildingModel is static, so it is one flag shared by every model instance in the
            // process, not per model.
            IsBuildingModel = false;
        }

        public DataBoundGanttModel(IEnumerable boundColl,
                                   DateTime projectStartDate,
                                   DateTime projectEndDate,
                                   ScheduleFrom scheduleFrom,
                                   bool validateDepSettings,
                                   bool enforceDependencies,
                                   bool autoCalcParentTimes,
                                   bool adjustDurationForResources,
                                   double lagStringUnitsInHours,
            // These are the bindings used to read/set this object (inc. Resource List) 
                                   System.Windows.Data.Binding idBinding,
                                   System.Windows.Data.Binding sortOrderBinding,
                                   System.Windows.Data.Binding nameBinding,
                                   System.Windows.Data.Binding indentLevelBinding,
                                   System.Windows.Data.Binding startTimeBinding,
                                   System.Windows.Data.Binding prefStartTimeBinding,
                                   System.Windows.Data.Binding effortBinding,
                                   System.Windows.Data.Binding endTimeBinding,
                                   System.Windows.Data.Binding predecessorTaskIndexBinding,
                                   System.Windows.Data.Binding progressPercentBinding,
                                   System.Windows.Data.Binding scheduleBinding,
                                   System.Windows.Data.Binding descriptionBinding,
                                   IEnumerable resourcesList,
                                   System.Windows.Data.Binding resourceNameBinding,
                                   System.Windows.Data.Binding resourceIDBinding,
                                   System.Windows.Data.Binding resourceScheduleBinding,
                                   System.Windows.Data.Binding assignedResourcesBinding,
                                   System.Windows.Data.Binding wbsIDBinding,
                // Factory method handler for calculating progress of Summary 
                                   CustomProgressCalculationCallback CustomProgressCalculation,
                // A schedule with working hours details is necessary to be able to do dependency enforcement
                                   MelleRa.GanttControls.HierarchicalModel.WorkTimeSchedule schedule,
                // Handler to allow users to enable/disable enforcing dependency constraints on an activity by activity basis
                                   Model.ShouldEnforceDependencyConstraintsHandler depConstraintHandler,
                // Handler to provide users a means to set a "default" WBS ID for a newly added activity
                                   Model.ProvideDefaultWBSIDHandler wbsIDHandler,
                // Converts the Resource ID list to the Display string
                                   System.Windows.Data.IValueConverter resAssgnStringConverter,
                                   System.Windows.Data.Binding isReadOnlyBinding,
                                   System.Windows.Data.Binding isStartTimeBlockedForCorrectionBinding,
                                   System.Windows.Data.Binding isEndTimeBlockedForCorrectionBinding,
                                   System.Windows.Data.Binding durationBinding)
            : base(schedule, depConstraintHandler, wbsIDHandler)
        {
            // Settings are assigned before anything is built, because the loops below rely on
            // them, for example SortOrderBinding, EnforceDependencyConstraints and
            // LagStringUnitsInHours.
            this.ScheduleFrom = scheduleFrom;
            this.ProjectStartDate = projectStartDate;
            this.ProjectEndDate = projectEndDate;
            this.ValidateDependencySetting = validateDepSettings;
            this.EnforceDependencyConstraints = enforceDependencies;
            this.AutoCalculateSummaryTaskTimes = autoCalcParentTimes;
            this._boundColl = boundColl;
            this._resList = resourcesList;
            this.AdjustDurationOnAssignment = adjustDurationForResources;
            this.LagStringUnitsInHours = lagStringUnitsInHours;
            this.CustomProgressCalculation = CustomProgressCalculation;
            this._resAssgnStringConverter = resAssgnStringConverter;

            // Holds the chain of ancestors of the most recent activity; the top of the stack is
            // the parent of the current nesting level.
            Stack<DataBoundActivity> actPosPosStack = new Stack<DataBoundActivity>();
            DataBoundActivity previousActivity = null;
            int previousIndent = 0;
            IDBinding = idBinding;
            NameBinding = nameBinding;
            SortOrderBinding = sortOrderBinding;
            IndentLevelBinding = indentLevelBinding;
            StartTimeBinding = startTimeBinding;
            PrefStartTimeBinding = prefStartTimeBinding;
            EffortBinding = effortBinding;
            EndTimeBinding = endTimeBinding;
            PredecessorBinding = predecessorTaskIndexBinding;
            ProgressPercentBinding = progressPercentBinding;
            ScheduleBinding = scheduleBinding;
            DescBinding = descriptionBinding;
            ResourceNameBinding = resourceNameBinding;
            ResourceIDBinding = resourceIDBinding;
            ResourceScheduleBinding = resourceScheduleBinding;
            AssignedResourcesBinding = assignedResourcesBinding;
            WBSIDBinding = wbsIDBinding;
            IsReadOnlyBinding = isReadOnlyBinding;
            IsStartTimeBlockedForCorrectionBinding = isStartTimeBlockedForCorrectionBinding;
            IsEndTimeBlockedForCorrectionBinding = isEndTimeBlockedForCorrectionBinding;
            DurationBinding = durationBinding;
            // Subscribed before any activity exists, so resource text read during
            // TransferDataFromBoundToSelf can already be turned into assignments through the
            // model's converter handler.
            DataBoundActivities.ConvertResourceListFromResourceString += new Model.ConvertResourceListFromResourceStringHandler(DataBoundGanttModel_ConvertResourceListFromResourceString);

            // just in case a specific activity has a Predecessor String that specifies another later activity prior to the arriving at the 
            // Predecessor string's activity in a sequencial manner. This list keeps track of such activities so that we can process their Pred String later
            IList<DataBoundActivity> actsWithPredecessor = new List<DataBoundActivity>();

            // First pass: hierarchy and durations. IsBuildingModel is raised for the pass and
            // reset in finally, even if a negative indent throws.
            using (var delayUpdatesAllowWhileEnforcingDependencyConstraints = new DelayUpdates())
            {
                try
                {
                    DataBoundGanttModel.IsBuildingModel = true;

                    if (this._resList != null)
                    {
                        foreach (var item in _resList)
                        {
                            // Resources are loaded before activities so that assignment strings
                            // parsed during the activity transfer can be matched against
                            // GanttResources.
                            this.GanttResources.Add(new DataBoundGanttResource(item, resourceNameBinding, resourceIDBinding, resourceScheduleBinding));
                        }
                    }

                    // Processing Activities
                    List<DataBoundActivity> activitiesWithChildren = new List<DataBoundActivity>();
                    // One-based row counter; it advances for every bound item, whatever its
                    // indent.
                    int sortOrder = 1;
                    foreach (var item in this._boundColl)
                    {
                        // The ValueBinder reads the indent through the indent binding and is
                        // disposed after each row.
                        using (ValueBinder<int> vb = new ValueBinder<int>(item, indentLevelBinding))
                        {
                            var indent = vb.Value;

                            // Indents must be zero or more; any negative value aborts the whole
                            // construction.
                            if (indent < 0)
                            {
                                throw new NotSupportedException("Specified Indent is < 0 and not supported.");
                            }

                            // The ID and WBS are transferred before the activity is attached, and
                            // the remaining data after it is placed in the hierarchy.
                            var act = this.CreateNewDataBoundActivity(item);
                            act.TransferIDFromBoundToSelf();
                            act.TransferWBSFromBoundToSelf();

                            // arrange into the hierarchy based on the indents...
                            if (indent == 0 || previousActivity == null)
                            {
                                // An indent of 0, or a first row of any indent, starts a new
                                // top-level activity and clears the ancestor stack.
                                this.Activities.Add(act);
                                previousActivity = act;
                                previousIndent = 0;
                                actPosPosStack.Clear();
                            }
                            else if (indent > previousIndent)
                            {
                                // Deeper row: the previous activity becomes a parent.
                                // previousIndent grows by exactly one, so a jump from 0 to 3 still
                                // nests only one level deeper. An activity is listed here at most
                                // once, because previousActivity moves on to the child right away.
                                activitiesWithChildren.Add(previousActivity);  // for every activity with children we'll need to calculate the Duration
                                previousActivity.ChildActivities.Add(act);
                                actPosPosStack.Push(previousActivity);
                                previousActivity = act;
                                previousIndent++;
                            }
                            else
                            {
                                // Same or shallower row. Example: rows A(0), B(1), C(2), D(1)
                                // leave the stack holding [A, B] when D arrives. popCount = 2 - 1
                                // = 1 pops B, so D becomes a child of A. With equal indents
                                // popCount is 0 and the row becomes a sibling.
                                var popCount = previousIndent - indent;
                                for (int i = 1; i <= popCount; i++)
                                {
                                    actPosPosStack.Pop();
                                }
                                actPosPosStack.Peek().ChildActivities.Add(act);
                                previousActivity = act;
                                previousIndent -= popCount;
                            }

                            // Data is transferred only after the activity has been attached to its
                            // parent or to the root collection.
                            act.TransferDataFromBoundToSelf();

                            // keep track of all activities with Preds...
                            if (!string.IsNullOrEmpty(act.PredecessorIndexString))
                            {
                                // Predecessors are only collected here. They are resolved in the
                                // second pass, after every row exists and IDs can be looked up.
                                actsWithPredecessor.Add(act);
                            }

                            // Temporarily push the sort order into the "SortOrder" member of the Activity itself 
                            // IF there is no corresponding Binding is set.
                            // Keep in mind that the underlying ActivitiesCollection sorts items based on the property Activity.SortOrder
                            if (this.SortOrderBinding == null)
                            {
                                // Without a SortOrder binding, the row position (1, 2, 3, ...)
                                // becomes the activity's sort order, so the collection keeps the
                                // bound collection's order.
                                act.SortOrder = sortOrder;
                            }

                            sortOrder++;
                        }
                    }

                    // Process Summary Tasks
                    foreach (var item in activitiesWithChildren)
                    {
                        // Parents were added in row order, so each parent is updated before the
                        // parents nested under it.
                        item.UpdateDuration();
                    }

                    // Child WBS IDs are refreshed once the whole hierarchy is in place.
                    this.DataBoundActivities.UpdateChildWBSIDs();
                }
                finally
                {
                    DataBoundGanttModel.IsBuildingModel = false;
                }
            }


            // Second pass: dependencies, again with IsBuildingModel raised and reset in finally.
            using (var delayUpdates = new DelayUpdates())
            {
                try
                {
                    DataBoundGanttModel.IsBuildingModel = true;

                    foreach (var act in actsWithPredecessor)
                    {
                        // If predecessor activities are available then process them and set predecessor...
                        this.ProcessPredecessorsAndAddDependencies(act);
                    }

                    // ensuring order among activities (where the target has a predecessor)...
                    if (this.EnforceDependencyConstraints)
                    {
                        // Each item yielded by OrderedDependencyList over the model's dependencies
                        // is passed to ApplyDependencyConstraints, which applies
                        // EnsureActivityOrder to its predecessor dependencies.
                        foreach (IActivity dep in new OrderedDependencyList(this.Dependencies))
                        {
                            ApplyDependencyConstraints(dep);
                        }
                    }
                }
                finally
                {
                    DataBoundGanttModel.IsBuildingModel = false;
                }
            }
        }

        #region Public Methods

        /// <summary>
        /// Asks each predecessor dependency of the given activity to enforce its ordering on the
        /// two activities it links. An activity without predecessors is left unchanged.
        /// </summary>
        public void ApplyDependencyConstraints(IActivity activity)
        {
            var deps = this.Dependencies.GetPredecessors(activity);
            foreach (IActivityDependency dep in deps)
            {
                dep.EnsureActivityOrder();
            }
        }

        #endregion

        #region Static Members

        /// <summary>
        /// Set to true during both construction passes; constructor code resets it to false in
        /// finally blocks.
        /// </summary>
        public static bool IsBuildingModel { get; set; }

        #endregion

        #region Overrides

        /// <summary>
        /// Single point where activities are created, used both by the constructor and by
        /// CreateNewActivity. A subclass can override it to supply its own DataBoundActivity type
        /// with the same bindings.
        /// </summary>
        protected virtual DataBoundActivity CreateNewDataBoundActivity(object boundObj)
        {
            var activity = new DataBoundActivity(this, boundObj, this.IDBinding, this.SortOrderBinding, this.NameBinding, this.IndentLevelBinding,
                                                 this.StartTimeBinding, this.PrefStartTimeBinding, this.EffortBinding, this.EndTimeBinding,
                                                 this.PredecessorBinding, this.ProgressPercentBinding, this.ScheduleBinding, this.DescBinding,
                                                 this.AssignedResourcesBinding, this.WBSIDBinding, this.IsReadOnlyBinding, this.IsStartTimeBlockedForCorrectionBinding, 
                                                 this.IsEndTimeBlockedForCorrectionBinding, this.DurationBinding);
            return activity;
        }

        /// <summary>
        /// Handles conversion requests raised by activities through the root collection.
        /// ConvertBack false turns args.ResourceText into args.Assignments, and true turns
        /// args.Assignments back into args.ResourceText.
        /// </summary>
        private void DataBoundGanttModel_ConvertResourceListFromResourceString(object source, ConvertResourceListFromResourceStringEventArgs args)
        {
            if (!args.ConvertBack)
            {
                // then we need to convert from ResourceText to ResourceList (=> Assignments)...

                // if a converter is available then use it...
                if (_resAssgnStringConverter != null)
                {
                    // The whole args object is passed as the value and the model as the parameter.
                    // The converter's return value is ignored, so a custom converter must write
                    // its result into args.
                    _resAssgnStringConverter.Convert(args, null, this, null);
                }
                else
                {
                    // use default parsing logic...
                    // clear existing Assignments (just in case...)
                    args.Assignments.Clear();
                    // The default parsing matches the text against the model's GanttResources and
                    // fills the assignments list, which was cleared just above.
                    Gantt.ValueConverters.ConverterUtils.ConvertResourceTextToAssignments(args.ResourceText, this.GanttResources, args.Assignments);
                }
            }
            else
            {
                // else convert back from the ResourceList => ResourceText
                if (_resAssgnStringConverter != null)
                {
                    // Same convention as Convert: the args object is passed and the result is
                    // expected on args.ResourceText.
                    _resAssgnStringConverter.ConvertBack(args, null, this, null);
                }
                else
                {
                    // use default convertback logic...
                    args.ResourceText = Gantt.ValueConverters.ConverterUtils.GetResourcesText(args.Assignments, true, false);
                }
            }
        }

        #endregion

        /// <summary>
        /// This method ensures that the Predecessor string is properly processed and new dependencies are added to the Model to
        /// ensure data integrity.
        /// </summary>
        /// <param name="newActivity"></param>
        private void ProcessPredecessorsAndAddDependencies(DataBoundActivity newActivity)
        {
            // Shared by the constructor's second pass and CreateNewActivity. Parse error messages
            // are discarded here; only the entries that parsed successfully are applied.
            if (!string.IsNullOrEmpty(newActivity.PredecessorIndexString))
            {
                int[] predIDs;
                DependencyType[] depTypes;
                TimeSpan[] lags;
                string message;
                DataBoundGanttModel.ProcessPredecessorString(newActivity.PredecessorIndexString, this.LagStringUnitsInHours, out predIDs, out depTypes, out lags, out message);
                // processingPredString is raised on the activity for the time its dependencies are
                // being created from its own string, and lowered before the string is refreshed.
                newActivity.processingPredString = true;
                for (int i = 0; i < predIDs.Length; i++)
                {
                    // IDs are resolved through the model indexer. Entries whose activity is not
                    // found, or that CanAddNewDependency rejects, are skipped silently.
                    var predTask = this[predIDs[i]];
                    if (predTask != null && this.CanAddNewDependency(predTask, newActivity))
                    {
                        this.CreateNewDependencyInternal(predTask, newActivity, depTypes[i], lags[i], true);
                    }
                }
                newActivity.processingPredString = false;
                // Runs after the flag is lowered, so the activity rebuilds its predecessor string
                // from the dependencies it now has.
                newActivity.UpdatePredecessorString();
            }
        }

        /// <summary>
        /// Returns false with a message for parse errors, or for the first ID that matches no
        /// activity. An empty or null string is valid. Dependency types and lags are only checked
        /// by the parser here, and CanAddNewDependency is not consulted.
        /// </summary>
        public bool ValidatePredecessorString(string predIndexString, IActivity editedActivity, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (!string.IsNullOrEmpty(predIndexString))
            {
                int[] predIDs;
                DependencyType[] depTypes;
                TimeSpan[] lags;
                DataBoundGanttModel.ProcessPredecessorString(predIndexString, this.LagStringUnitsInHours, out predIDs, out depTypes, out lags, out errorMessage);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    return false;
                }
                else
                {
                    // We do basic validation here...
                    for (int i = 0; i < predIDs.Length; i++)
                    {
                        var predTask = this[predIDs[i]];
                        if (predTask == null)
                        {
                            // Only the first unknown ID is reported, because the method returns
                            // immediately.
                            errorMessage = predIDs[i].ToString() + " is not a valid Activity ID";
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Parses a comma-separated list whose entries are an ID, an optional two-letter type (FS,
        /// SS, FF, SF), and an optional lag after + or -. The lag is given in units of
        /// lagStringUnitsInHours. The three output arrays are parallel, so index i of each
        /// describes the same entry. Errors are appended to errorMessage without stopping the
        /// parse.
        /// </summary>
        public static void ProcessPredecessorString(string predString, double lagStringUnitsInHours,
                                                    out int[] predIDs, out DependencyType[] depTypes, out TimeSpan[] lags, out string errorMessage)
        {
            errorMessage = string.Empty;

            var predIDlist = new List<int>();
            var depTypeList = new List<DependencyType>();
            var lagList = new List<TimeSpan>();

            if (!String.IsNullOrEmpty(predString))
            {
                foreach (var item in predString.Split(','))
                {
                    var trimmedStr = item.Trim();
                    // Empty entries, for example from "1,,2" or a trailing comma, are ignored.
                    if (trimmedStr.Length == 0)
                    {
                        continue;
                    }

                    // now parse...
                    string[] splittedString = null;
                    bool isPositiveLag = true;

                    // A '-' anywhere marks a negative lag; otherwise the entry is split on '+'.
                    // Only the text before the sign and the first part after it are used.
                    if (trimmedStr.Contains('-'))
                    {
                        splittedString = trimmedStr.Split('-');
                        isPositiveLag = false;
                    }
                    else
                    {
                        // possibility: only + is present, no lag...
                        splittedString = trimmedStr.Split('+');
                    }

                    int predID = -1;
                    var depType = DependencyType.FinishToStart;
                    var lag = System.TimeSpan.Zero;

                    // Example "5SS+2" with lagStringUnitsInHours 8: the whole entry "5SS" fails
                    // int parsing. The last two characters "SS" become the type and "5" becomes
                    // the ID, giving StartToStart. The lag is 2 × 8 = 16 hours.
                    var idAndTypeStr = splittedString[0].Trim();
                    if (!int.TryParse(idAndTypeStr, out predID))
                    {
                        // One-character text that is not a number cannot hold both an ID and a
                        // type, so the entry is reported and skipped.
                        if (idAndTypeStr.Length < 2)
                        {
                            errorMessage += string.Format("Unexpected string encountered: {0}. (Valid examples: 10, 10SS, 5FS, etc.)", idAndTypeStr);
                            continue;
                        }

                        predID = -1;
                        var depTypeStr = idAndTypeStr.Substring(idAndTypeStr.Length - 2, 2);
                        idAndTypeStr = idAndTypeStr.Substring(0, idAndTypeStr.Length - 2);
                        if (!int.TryParse(idAndTypeStr, out predID))
                        {
                            predID = -1;
                            // An entry with a non-numeric ID part is reported and dropped, because
                            // predID stays -1.
                            errorMessage += idAndTypeStr + " is not a valid ID (number).";
                        }

                        if (predID != -1)
                        {
                            if (!DataBoundGanttModel.TryParse(depTypeStr, out depType))
                            {
                                // After a failed type parse, TryParse leaves depType as
                                // FinishToStart. The entry is still added with that type,
                                // alongside the error.
                                errorMessage += depTypeStr + " is not a valid Dependency Type";
                            }
                        }
                    }

                    if (predID != -1)
                    {
                        if (splittedString.Length > 1)
                        {
                            double lagNumber = 0.0;
                            // Lags are read with the invariant culture, so "1.5" always means one
                            // and a half whatever the UI culture.
                            if (!double.TryParse(splittedString[1].Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out lagNumber))
                            {
                                // A failed parse leaves lagNumber at 0, so the entry is still
                                // added with a zero lag.
                                errorMessage += splittedString[1].Trim() + " is not a valid lag string. Specify a valid number.";
                            }

                            // Example "3-1.5" with units of 8 hours: 1.5 × 8 = 12 hours, negated
                            // to -12 hours because the entry contains '-'.
                            lag = TimeSpan.FromHours(lagNumber * lagStringUnitsInHours);
                            if (!isPositiveLag)
                            {
                                lag = -lag;
                            }
                        }

                        // finally add preds...
                        if (predIDlist.IndexOf(predID) == -1)
                        {
                            // Duplicate IDs keep only their first entry: "4,4SS" yields a single
                            // FinishToStart dependency on 4.
                            predIDlist.Add(predID);
                            depTypeList.Add(depType);
                            lagList.Add(lag);
                        }
                    }
                }
            }

            // The arrays are always created, empty when the input is empty, null or fully invalid,
            // so callers can loop over them without null checks.
            predIDs = new int[predIDlist.Count];
            predIDlist.CopyTo(predIDs, 0);

            depTypes = new DependencyType[depTypeList.Count];
            depTypeList.CopyTo(depTypes, 0);

            lags = new TimeSpan[lagList.Count];
            lagList.CopyTo(lags, 0);
        }

        /// <summary>
        /// Contructs a Predecessor String from a list of given IActivityDependency(s)
        /// </summary>
        /// <param name="dependencies"></param>
        /// <param name="lagStringUnitsInHours"></param>
        /// <returns></returns>
        internal static string ConstructPredecessorString(IList<IActivityDependency> dependencies, double lagStringUnitsInHours)
        {
            // Produces the format ProcessPredecessorString reads, so the two round-trip. A
            // FinishToStart with a 16-hour lag at 8 hours per unit gives "5+2". A null or empty
            // list returns an empty string.
            var preds = string.Empty;
            if (dependencies != null)
            {
                foreach (var dep in dependencies)
                {
                    // The predecessor is named by its activity ID, the same key that this[...]
                    // resolves when the string is parsed.
                    var pred = dep.FromActivity.ID.ToString();
                    switch (dep.Type)
                    {
                        case DependencyType.FinishToFinish:
                            pred += "FF";
                            break;
                        case DependencyType.StartToFinish:
                            pred += "SF";
                            break;
                        case DependencyType.StartToStart:
                            pred += "SS";
                            break;
                        case DependencyType.FinishToStart:
                        // FinishToStart, and any other value, adds no suffix, matching the
                        // parser's default type.
                        default:
                            break;
                    }
                    if (dep.Lag > TimeSpan.Zero)
                    {
                        // The lag is divided by the unit size and written in the invariant
                        // culture, matching the invariant parsing on the way in.
                        pred += "+" + (dep.Lag.TotalHours / lagStringUnitsInHours).ToString(CultureInfo.InvariantCulture);
                    }
                    else if (dep.Lag < TimeSpan.Zero)
                    {
                        // The magnitude is written after the '-', so a -12 hour lag at 8 hours per
                        // unit becomes "-1.5".
                        pred += "-" + (-(dep.Lag.TotalHours / lagStringUnitsInHours)).ToString(CultureInfo.InvariantCulture);
                    }
                    preds += pred;
                    preds += ",";
                }
            }
            // Removes the trailing separator appended after the last entry.
            return preds.TrimEnd(',');
        }

        /// <summary>
        /// Case-insensitive mapping of a two-letter code to a dependency type. Unknown codes return
        /// false and report FinishToStart.
        /// </summary>
        private static bool TryParse(string depType, out DependencyType matchingType)
        {
            depType = depType.ToLower();
            switch (depType)
            {
                case "ss":
                    matchingType = DependencyType.StartToStart;
                    return true;
                case "sf":
                    matchingType = DependencyType.StartToFinish;
                    return true;
                case "fs":
                    matchingType = DependencyType.FinishToStart;
                    return true;
                case "ff":
                    matchingType = DependencyType.FinishToFinish;
                    return true;
                default:
                    break;
            }
            matchingType = DependencyType.FinishToStart;
            return false;
        }

        protected override ActivitiesCollection CreateActivitiesCollection()
        {
            // The root collection has no parent activity; it is the collection the model exposes
            // as Activities.
            return new DataBoundActivitiesCollection(null, this);
        }

        private int GetIndent(object boundObject, string path)
        {
            return boundObject.GetValue<int>(path, new StringToIntConverter());
        }

        /// <summary>
        /// Defaults to also appending the item to the bound collection.
        /// </summary>
        public override IActivity CreateNewActivity(object boundObject)
        {
            return CreateNewActivity(boundObject, true);
        }

        /// <summary>
        /// With addToBoundList true, the item is appended to the bound source first, which requires
        /// that source to be an IList; otherwise nothing is created and NotSupportedException is
        /// thrown. With false, the caller is assumed to have the item in the source already.
        /// </summary>
        public override IActivity CreateNewActivity(object boundObject, bool addToBoundList)
        {
            if (addToBoundList)
            {
                if (this.BoundCollAsList != null)
                {
                    this.BoundCollAsList.Add(boundObject);
                }
                else
                {
                    throw new NotSupportedException("The bound ItemsSource should be of type IList to be able to add the new item into it.");
                }
            }

            // The new sort order is obtained before the activity is created.
            var sortOrder = GetNewSortOrder();
            var act = this.CreateNewDataBoundActivity(boundObject);
            act.TransferIDFromBoundToSelf();
            act.TransferWBSFromBoundToSelf();

            // this association must take place here and not in the DataBoundActivity to keep things decoupled
            this.Activities.Add(act);

            // SortOrder is assigned after the data transfer, so the value from GetNewSortOrder is
            // the one the activity ends up with. The activity is always added at the top level.
            act.TransferDataFromBoundToSelf();
            act.SortOrder = sortOrder;

            this.OnNewActivityAdded(new NewActivityAddedEventArgs(act, null, -1));
            // Unlike the constructor, predecessors are resolved immediately, outside any
            // DelayUpdates scope and without raising IsBuildingModel.
            ProcessPredecessorsAndAddDependencies(act);
            return act;
        }

        public override IActivityDependency CreateNewDependency(IActivity from, IActivity to, DependencyType type, TimeSpan lag)
        {
            var dependency = base.CreateNewDependency(from, to, type, lag);
            // The target activity is told about each new predecessor dependency after the base
            // model has created it.
            to.OnAddedPredecessorDependency(dependency);
            return dependency;
        }

    }

    #region Helper Classes

    /// <summary>
    /// Activity collection used at the root of a DataBoundGanttModel. It keeps two inverse
    /// dictionaries for ID lookups, passes its indent level down to its items, and re-raises
    /// resource conversion requests from its items.
    /// </summary>
    public class DataBoundActivitiesCollection : ActivitiesCollection
    {
        private int _indentLevel = 0;
        /// <summary>
        /// The two dictionaries are kept as exact inverses of each other. Entries are only written
        /// in OnChildPropertyChanged and removed there or in UnsubscribeToChildEvents.
        /// </summary>
        private Dictionary<int, IActivity> _activityByID = new Dictionary<int, IActivity>();
        private Dictionary<IActivity, int> _idByActivity = new Dictionary<IActivity, int>();

        public DataBoundActivitiesCollection(IActivity parent, IGanttModel model) : base(parent, model)
        {

        }

        protected override void OnChildPropertyChanged(IActivity child, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnChildPropertyChanged(child, e);
            // An activity is indexed only when a change to its "ID" property reaches this method.
            // An activity that never reports one is not found by GetActivityById.
            if (e.PropertyName == "ID")
            {
                // we need to register/de-register this activity in a dictionary so that there's faster retrieval later...
                if (_idByActivity.ContainsKey(child))
                {
                    // Removes the activity's old ID so that it is no longer found under a value it
                    // has left.
                    var existingId = _idByActivity[child];
                    _activityByID.Remove(existingId);
                    _idByActivity.Remove(child);
                }

                // register the activity; one that held this id before loses its reverse entry...
                IActivity previous;
                // When IDs collide, the most recent holder wins. If A has ID 5 and B changes to 5,
                // A loses its reverse entry and 5 now maps to B, so A is found by neither lookup.
                if (_activityByID.TryGetValue(child.ID, out previous))
                {
                    _idByActivity.Remove(previous);
                }
                _activityByID[child.ID] = child;
                _idByActivity[child] = child.ID;
            }
        }

        /// <summary>
        /// Every item must be a DataBoundActivity, because the as-cast result is dereferenced
        /// directly. The item hooks its resource conversion event to this collection and takes the
        /// collection's indent level.
        /// </summary>
        protected override void SubscribeToChildEvents(IActivity activity)
        {
            (activity as DataBoundActivity).ConvertResourceListFromResourceString += new Model.ConvertResourceListFromResourceStringHandler(dbActivity_ConvertResourceListFromResourceString);
            (activity as DataBoundActivity).IndentLevel = this.IndentLevel;
            // The base subscription runs after the data-bound wiring, so the item already carries
            // its indent level when the base logic sees it.
            base.SubscribeToChildEvents(activity);
        }

        /// <summary>
        /// Re-raises an item's request as this collection's own event, with the collection as
        /// sender. On the root collection, the model's handler receives it.
        /// </summary>
        void dbActivity_ConvertResourceListFromResourceString(object source, ConvertResourceListFromResourceStringEventArgs args)
        {
            OnConvertResourceListFromResourceString(args);
        }

        protected override void UnsubscribeToChildEvents(IActivity activity)
        {
            // Removes the item from both dictionaries before detaching it, so removed activities
            // can no longer be found by ID.
            int removedId;
            if (_idByActivity.TryGetValue(activity, out removedId))
            {
                _activityByID.Remove(removedId);
                _idByActivity.Remove(activity);
            }
            (activity as DataBoundActivity).ConvertResourceListFromResourceString -= new Model.ConvertResourceListFromResourceStringHandler(dbActivity_ConvertResourceListFromResourceString);
            // Detaching mirrors SubscribeToChildEvents: the data-bound handler first, then the
            // base logic.
            base.UnsubscribeToChildEvents(activity);
        }

        internal void OnConvertResourceListFromResourceString(ConvertResourceListFromResourceStringEventArgs args)
        {
            if (ConvertResourceListFromResourceString != null)
            {
                ConvertResourceListFromResourceString(this, args);
            }
        }
        internal event ConvertResourceListFromResourceStringHandler ConvertResourceListFromResourceString;


        /// <summary>
        /// Setting a new value raises PropertyChanged and assigns the same level to every item in
        /// the collection. Setting the same value again does nothing.
        /// </summary>
        protected internal int IndentLevel
        {
            get { return this._indentLevel; }
            set
            {
                if (_indentLevel != value)
                {
                    _indentLevel = value;
                    this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("IndentLevel"));
                    foreach (IActivity item in this)
                    {
                        (item as DataBoundActivity).IndentLevel = value;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an ID that was never indexed, or whose activity was removed or
        /// replaced.
        /// </summary>
        public IActivity GetActivityById(int id)
        {
            if (_activityByID.ContainsKey(id))
            {
                return _activityByID[id];
            }
            return null;
        }

        /// <summary>
        /// Returns -1 when the activity is not indexed in this collection.
        /// </summary>
        public int GetIdByActivity(IActivity child)
        {
            if (_idByActivity.ContainsKey(child))
            {
                return _idByActivity[child];
            }
            return -1;
        }
    }

    #endregion

}

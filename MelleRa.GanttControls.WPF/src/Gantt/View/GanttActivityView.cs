/*
 * Wraps one IActivity as a bindable row object for the gantt's task tree. It holds the row's
 * parent, indent, expansion, selection, highlight, read-only state and predecessor text as
 * dependency properties. The constructor subscribes to the activity's child list and property
 * changes, so IsParent and IsRegularTask follow the model. It also binds ParentActivity and
 * IndentLevel through ParentView, so reparenting updates them. PredecessorIndexString works in
 * both directions: an edit to it rebuilds the activity's dependencies in the model, and the
 * activity's own text is copied back with a guard flag so that copy starts no rebuild. Dispose
 * removes the subscriptions and bindings the constructor made.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Gantt chart UI with the left tree for tasks
    /// </summary>
    public class GanttActivityView : FrameworkElement, IActivityView, IParentData, IHasDisplayIndexInfo, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Horizontal space per indent level; LevelToIndentWidth multiplies it by the level.
        /// </summary>
        const double EXPANDER_WIDTH = 12; // px

        IActivity activity;
        /// <summary>
        /// Set by RefreshPredString while it writes PredecessorIndexString, so that write does not
        /// rebuild dependencies.
        /// </summary>
        bool _ignorePredUpdates = false;

        #region Events

        /// <summary>
        /// Passes each highlight change to the owning GanttControl, together with the activity and
        /// its new state.
        /// </summary>
        private static void IsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttActivityView row = d as GanttActivityView;
            row.OnIsHighlightedChanged();
        }

        internal void OnIsHighlightedChanged()
        {
            GC.OnActivityHighlighted(this.Activity, this.IsHighlighted);
        }

        /// <summary>
        /// Used to look up predecessors by index and to check whether the dependency collection is
        /// in the middle of a change.
        /// </summary>
        public IGanttModel Model { get; private set; }
        /// <summary>
        /// Inside this class the name GC refers to this property, not System.GC. It is set in the
        /// constructor and set to null by Dispose.
        /// </summary>
        GanttControl GC { get; set; }
        /// <summary>
        /// We have binding to this.
        /// </summary>
        public GanttActivityView Self
        {
            get
            {
                return this;
            }
            // Any assignment throws the value away and only raises PropertyChanged for Self, which
            // makes bindings on Self read this object again.
            set
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Self"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Dependency Properties External
        /// <summary>
        /// Boolean, true if activity is a regular task. 
        /// Regular task is determined by having no sub tasks and have an activity time
        /// Bindable.
        /// </summary>
        public bool IsRegularTask
        {
            get { return (bool)GetValue(IsRegularTaskProperty); }
            set { SetValue(IsRegularTaskProperty, value); }
        }


        /// <summary>
        /// Width of indentation - base on indent level..
        /// </summary>
        public double IndentWidth
        {
            get { return (double)GetValue(IndentWidthProperty); }
            set { SetValue(IndentWidthProperty, value); }
        }

        /// <summary>
        /// Background, SelectionFill and SelectionFillOpacity have no setter here; their values
        /// come through SetValue, styles or bindings on their dependency properties.
        /// </summary>
        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
        }

        public double SelectionFillOpacity
        {
            get { return (double)GetValue(SelectionFillOpacityProperty); }
        }

        public Brush SelectionFill
        {
            get { return (Brush)GetValue(SelectionFillProperty); }
        }
        /// <summary>
        /// Bindable
        /// </summary>
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }
        /// <summary>
        /// Bindable
        /// </summary>
        public bool IsRelatedItemHighlighted
        {
            get { return (bool)GetValue(IsRelatedItemHighlightedProperty); }
            set { SetValue(IsRelatedItemHighlightedProperty, value); }
        }
        #endregion

        #region Dependency Properties

        private static void IsExpandedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttActivityView row = d as GanttActivityView;
            row.OnExpandedChanged();
        }

        public event EventHandler ExpandedChanged;

        /// <summary>
        /// Handlers run inside a DelayUpdates scope, which is disposed as soon as they return.
        /// </summary>
        void OnExpandedChanged()
        {
            using (DelayUpdates work = new DelayUpdates())
            {
                if (ExpandedChanged != null)
                {
                    ExpandedChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// IsParent and IndentLevel share this callback, so a change to either one recomputes
        /// IndentWidth.
        /// </summary>
        private static void IsParentAndIndentLevelChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GanttActivityView view = d as GanttActivityView;
            view.UpdateIndentWidth();
        }

        // call when we change the IsParent or Indentlevel values.
        void UpdateIndentWidth()
        {
            this.IndentWidth = LevelToIndentWidth(this.IndentLevel, this.IsParent);
        }

        /// <summary>
        /// Return the width based on the indentlevel.
        /// </summary>
        /// <param name="level"></param>
        /// <param name="isparent"></param>
        /// <returns></returns>
        public static double LevelToIndentWidth(int level, bool isparent)
        {
            // Each level adds EXPANDER_WIDTH: level 3 gives 36 px, and level 0 or a negative level
            // gives 0.
            double width = 0;
            if (level > 0)
            {
                //To ident many levels we need to add the Expanderspace * level as many levels as you have 
                width += level * EXPANDER_WIDTH;
            }

            return width;
        }

        #endregion

        #region public methods
        /// <summary>
        /// Create an activity view from an activity.
        /// During creation we set the indentLevel, parent view, isParent properties
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="parentView"></param>
        public GanttActivityView(IActivity activity, IActivityView parentView, IGanttModel model, GanttControl gc)
        {
            // activity must be set first, because OnChildListChanged and OnTimesChanged below read
            // it through Activity.
            this.activity = activity;
            // Copying IsExpanded may run the expanded callback, but no ExpandedChanged handler can
            // be attached yet, so no event reaches anyone.
            this.IsExpanded = activity.IsExpanded;
            ParentView = parentView;
            this.Model = model;
            this.GC = gc;
            this.activity.ChildActivities.CollectionChanged += ChildActivities_CollectionChanged;
            this.activity.PropertyChanged += activity_PropertyChanged;
            // Sets the first IsParent and IsRegularTask values. Setting IsParent also recomputes
            // IndentWidth through its callback.
            this.OnChildListChanged();
            this.OnTimesChanged();

            // bind to ParentView's properties.
            Binding parentActivityBinding = new Binding("ParentView.Activity");
            // The Self source with a path through ParentView makes ParentActivity follow the
            // parent view's activity whenever ParentView is replaced, for example by ReparentView.
            parentActivityBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(GanttActivityView.ParentActivityProperty, parentActivityBinding);

            Binding parentIndentBinding = new Binding("ParentView.IndentLevel");
            parentIndentBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            parentIndentBinding.Converter = new MelleRa.Windows.Controls.Gantt.ValueConverters.ParentViewToIndentConverter();

            // IndentLevel is derived from the parent's IndentLevel by ParentViewToIndentConverter,
            // and its change callback then updates IndentWidth.
            this.SetBinding(GanttActivityView.IndentLevelProperty, parentIndentBinding);

            // bind to the GanttControl's isreadonly property
            if (gc.IsTaskReadOnlyBinding != null)
            {
                // Only the path and converter settings of the control's read-only binding are
                // copied. The source is this view, so the path is resolved against the
                // GanttActivityView.
                Binding isReadOnlyBinding = new Binding();
                isReadOnlyBinding.Path = gc.IsTaskReadOnlyBinding.Path;
                isReadOnlyBinding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
                isReadOnlyBinding.Converter = gc.IsTaskReadOnlyBinding.Converter;
                isReadOnlyBinding.ConverterParameter = gc.IsTaskReadOnlyBinding.ConverterParameter;
                this.SetBinding(GanttActivityView.IsReadOnlyProperty, isReadOnlyBinding);
            }

            // Passing true copies the activity's predecessor text without rebuilding the
            // dependencies the model already holds.
            this.RefreshPredString(true);
            this.UpdateIndentWidth();
        }

        public void Dispose()
        {
            // Handlers are removed before activity is set to null, because removal needs the
            // reference; afterwards Activity returns null.
            activity.ChildActivities.CollectionChanged -= ChildActivities_CollectionChanged;
            activity.PropertyChanged -= activity_PropertyChanged;
            activity = null;

            ParentView = null;
            this.Model = null;
            this.GC = null;
            //we need to clear them since the activityvirew will be unloaded from memory.
            this.ClearValue(GanttActivityView.ParentActivityProperty);
            this.ClearValue(GanttActivityView.IndentLevelProperty);
            this.ClearValue(GanttActivityView.IsReadOnlyProperty);
        }

        void activity_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to times and assignments only re-evaluate IsRegularTask here.
            if (e.PropertyName == "StartTime" || e.PropertyName == "EndTime" || e.PropertyName == "Assignments")
            {
                this.OnTimesChanged();
            }
            else if (e.PropertyName == "PredecessorIndexString")
            {
                // While the model's dependency collection is in the middle of a change, the new
                // text is copied with the guard set, so it does not rebuild dependencies.
                // Otherwise a changed value goes through PredIndexStringChanged and is applied to
                // the model.
                this.RefreshPredString(this.Model.Dependencies._inCollectionChanged);
            }
        }

        void OnTimesChanged()
        {
            this.UpdateIsRegularTask();
        }

        void UpdateIsRegularTask()
        {
            // A row is a regular task unless it has children or the activity is a milestone;
            // nothing else is checked.
            if (this.IsParent || this.Activity.IsMilestone)
            {
                this.IsRegularTask = false;
                return;
            }
            this.IsRegularTask = true;
        }

        /// <summary>
        /// Convert the activity into a milestone.
        /// </summary>
        /// <param name="activity"></param>
        public static void ConvertToMilestone(IActivity activity)
        {
            // Gives the activity zero duration by moving its end to its start.
            activity.EndTime = activity.StartTime;
        }

        /// <summary>
        /// Convert the activity to a normal task
        /// </summary>
        /// <param name="activity"></param>
        public static void ConvertToNormalTask(IActivity activity, GanttBase gc)
        {
            // Sets the duration to one base time unit of the first bottom header definition.
            // Without header definitions the activity is left unchanged.
            TimeScaleHeaderDefinitions defs = gc.GetValue(GanttBase.BottomTwoHeadersProperty) as TimeScaleHeaderDefinitions;
            if (defs != null)
            {
                TimeSpan ts = TimeComputingUtils.ConvertTimeUnitsToTimeSpan(defs[0].BaseTimeScaleType, 1);
                activity.EndTime = activity.StartTime + ts;

            }
        }
        #endregion

        #region Private Methods
        void ChildActivities_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.OnChildListChanged();
        }

        void OnChildListChanged()
        {
            // IsParent follows the child count, so adding the first child or removing the last one
            // flips it. Its callback updates IndentWidth before IsRegularTask is recomputed.
            this.IsParent = this.Activity.ChildActivities.Count > 0;
            this.UpdateIsRegularTask();
        }

        public void ReparentView(IActivityView parent)
        {

            if (parent == ParentView)
            {
                //a common case
                return;
            }

            // Replacing ParentView re-evaluates the ParentActivity and IndentLevel bindings, which
            // read through it.
            ParentView = parent;

            if (parent != null)
            {
                // The parent ends collapsed, as it was before; only the brief pass through the
                // expanded state matters.
                if (!parent.IsExpanded)
                {
                    //so that the parent have one child, controls should be generated for the child
                    parent.IsExpanded = true;
                    parent.IsExpanded = false;
                }
            }
        }
        #endregion

        #region IActivityView

        /// <summary>
        /// 0 based
        /// </summary>
        public int IndentLevel
        {
            get { return (int)GetValue(IndentLevelProperty); }
            private set { SetValue(IndentLevelProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// Implement IParentData.HasParent- return HasParent - means this item has an activity.
        /// </summary>

        bool IParentData.HasParent
        {
            get { return ParentView != null; }
        }

        /// <summary>
        /// Implementation of IParent Data
        /// </summary>
        object IParentData.Parent
        {
            get { return ParentView; }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        #endregion

        #region IHasDisplayInfo Members

        public int DisplayIndex
        {
            // DisplayIndex and Index are stored on the activity; this view only forwards them.
            get
            {
                return this.Activity.DisplayIndex;
            }
            set
            {
                this.Activity.DisplayIndex = value;
            }
        }

        public int Index
        {
            get
            {
                return this.Activity.Index;
            }
            set
            {
                this.Activity.Index = value;
            }
        }
        #endregion

        #region Public Properties

        public IActivity Activity
        {
            get { return activity; }
        }

        public IActivity ParentActivity
        {
            get { return (IActivity)GetValue(ParentActivityProperty); }
            set { SetValue(ParentActivityProperty, value); }
        }

        public bool IsParent
        {
            get { return (bool)GetValue(IsParentProperty); }
            set { SetValue(IsParentProperty, value); }
        }

        public IActivityView ParentView
        {
            get { return (IActivityView)GetValue(ParentViewProperty); }
            private set { SetValue(ParentViewProperty, value); }
        }

        /// <summary>
        /// Indices of the predecessors from our activity.
        /// </summary>
        public string PredecessorIndexString
        {
            get { return  (string)GetValue(PredecessorIndexStringProperty); }
            set { SetValue(PredecessorIndexStringProperty, value);}
        }
        /// <summary>
        /// Called when the predecessor index string changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        static void PredIndexStringChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            // As with any dependency property callback, this runs only when the value actually
            // changes.
            GanttActivityView row = (GanttActivityView)sender;
            row.UpdateActivityDependencies();
        }

        void UpdateActivityDependencies()
        {
            // The guard is set while RefreshPredString writes the activity's own text, which must
            // not be parsed back into dependencies.
            if (_ignorePredUpdates)
                return;
            string predText = this.PredecessorIndexString;
            IGanttModel model = this.Model;
            IActivity act = this.Activity;
            // Treated as a user grid edit: the text replaces all predecessors of this activity.
            UpdateActivityDependency(model, act, predText, NewDependencyAddScenarioType.UserGridEdit);

            // Shows the activity's own text after the rebuild, with the guard on, so this write
            // starts no second rebuild.
            RefreshPredString(true);
        }

        /// <summary>
        /// Extract lag string and the predessesor's index, and update the model's auto dependency
        /// </summary>
        /// <param name="model">Gantt's model</param>
        /// <param name="activity">predessesors belong to this activity</param>
        /// <param name="predText">llike 2FS+3,4,5SF</param>
        /// <param name="type"></param>
        public static void UpdateActivityDependency(IGanttModel model, IActivity activity, string predText, NewDependencyAddScenarioType type)
        {
            string ErrorMessage;
            int[] iDList;
            DependencyType[] dTypeList;
            TimeSpan[] tSpanList;

            // Parsing yields three arrays aligned by index: entry i names predecessor
            // model[iDList[i]], with dependency type dTypeList[i] and lag tSpanList[i]. The
            // model's LagStringUnitsInHours setting is passed to the parser.
            DataBoundGanttModel.ProcessPredecessorString(predText, model.LagStringUnitsInHours, out iDList, out dTypeList, out tSpanList, out ErrorMessage);
            using (DelayUpdates work = new DelayUpdates())
            {
                // All existing dependencies of the activity are cleared first, so the string fully
                // replaces them rather than adding to them.
                model.Dependencies.ClearDependencies(activity);
            }

            using (DelayUpdates work = new DelayUpdates())
            {
                for (int i = 0; i < iDList.Length; i++)
                {
                    // An entry is skipped when its lookup yields null. When the model validates
                    // settings, an entry is also skipped if CanAddNewDependency refuses it.
                    IActivity other = model[iDList[i]];

                    bool addNewDep = true;
                    if(model.ValidateDependencySetting)
                        addNewDep = model.CanAddNewDependency(other, activity, type, dTypeList[i], tSpanList[i]);

                    if (other != null && addNewDep)
                    {
                        // Each dependency runs from the predecessor other to this activity.
                        model.CreateNewDependency(other, activity, dTypeList[i], tSpanList[i]);
                    }
                }
            }
        }


        /// <summary>
        /// Update the text 
        /// </summary>
        /// <param name="ignoreUpdates"></param>
        void RefreshPredString(bool ignoreUpdates)
        {
            // try/finally puts the flag back even when the assignment throws. It is always reset
            // to false, not to its earlier value.
            try
            {
                _ignorePredUpdates = ignoreUpdates;
                this.PredecessorIndexString = this.Activity.PredecessorIndexString;
            }
            finally
            {
                _ignorePredUpdates = false;
            }
        }

        #endregion

        #region Overridden Methods
        public override string ToString()
        {
            // The parent name is empty for a top-level activity.
            return string.Format("{0}, Parent: {1}, Indent:{2}, IsParent:{3}", Activity.ActivityName, this.ParentActivity == null ? string.Empty : ParentActivity.ActivityName, IndentLevel, IsParent);
        }
        #endregion

        #region Dependency Property
        /// <summary>
        /// IndentLevel and IsParent both use IsParentAndIndentLevelChangedCallback, which keeps
        /// IndentWidth in step with them.
        /// </summary>
        public static readonly DependencyProperty IndentLevelProperty =
            DependencyProperty.Register("IndentLevel", typeof(int), typeof(GanttActivityView),
                new PropertyMetadata(0, new PropertyChangedCallback(IsParentAndIndentLevelChangedCallback)));

        /// <summary>
        /// Default true; the constructor overwrites it from the activity.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(GanttActivityView),
                new PropertyMetadata(true, new PropertyChangedCallback(IsExpandedChangedCallback)));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(GanttActivityView), new PropertyMetadata(false));

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(GanttActivityView), new PropertyMetadata(false));

        public static readonly DependencyProperty IsParentProperty =
            DependencyProperty.Register("IsParent", typeof(bool), typeof(GanttActivityView),
                new PropertyMetadata(false, new PropertyChangedCallback(IsParentAndIndentLevelChangedCallback)));

        /// <summary>
        /// Default true until the constructor's first UpdateIsRegularTask sets the real value.
        /// </summary>
        public static readonly DependencyProperty IsRegularTaskProperty =
            DependencyProperty.Register("IsRegularTask", typeof(bool), typeof(GanttActivityView), new PropertyMetadata(true));

        public static readonly DependencyProperty IndentWidthProperty =
            DependencyProperty.Register("IndentWidth", typeof(double), typeof(GanttActivityView), new PropertyMetadata(0.0));

        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register("Background", typeof(Brush), typeof(GanttActivityView), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectionFillOpacityProperty =
            DependencyProperty.Register("SelectionFillOpacity", typeof(double), typeof(GanttActivityView), new PropertyMetadata(1.0));

        public static readonly DependencyProperty SelectionFillProperty =
            DependencyProperty.Register("SelectionFill", typeof(Brush), typeof(GanttActivityView), new PropertyMetadata(null));

        /// <summary>
        /// Changes are reported to the GanttControl through IsHighlightedChanged.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register("IsHighlighted", typeof(bool), typeof(GanttActivityView), new UIPropertyMetadata(false, new PropertyChangedCallback(IsHighlightedChanged)));

        public static readonly DependencyProperty IsRelatedItemHighlightedProperty = DependencyProperty.Register("IsRelatedItemHighlighted", typeof(bool), typeof(GanttActivityView), new UIPropertyMetadata(false));

        public static readonly DependencyProperty ParentActivityProperty =
            DependencyProperty.Register("ParentActivity", typeof(IActivity), typeof(GanttActivityView), new PropertyMetadata(null));

        public static readonly DependencyProperty ParentViewProperty =
            DependencyProperty.Register("ParentView", typeof(IActivityView), typeof(GanttActivityView), new PropertyMetadata(null));

        /// <summary>
        /// Default is an empty string. The callback turns edits into dependency rebuilds unless the
        /// guard flag is set.
        /// </summary>
        public static readonly DependencyProperty PredecessorIndexStringProperty =
            DependencyProperty.Register("PredecessorIndexString", typeof(string), typeof(GanttActivityView), new PropertyMetadata(string.Empty, PredIndexStringChanged));

        #endregion

    }
}

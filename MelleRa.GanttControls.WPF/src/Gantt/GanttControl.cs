using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.ValueConverters;
using MelleRa.Windows.Controls.Gantt.UIConverters;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Gantt control is the main control in the Gantt Chart suite. It contains a <see cref="GanttTable"/> on the
    /// left side and a GanttChart on the right.
    /// </summary>
    public class GanttControl : GanttBase
    {
        private DateTime projectStartDate;
        private DateTime projectEndDate;
        private ScheduleFrom scheduleFrom;
        private Binding resourceIDBinding;

        private ObservableCollection<IActivity> _selActivities = null;
        private ReadOnlyObservableCollection<IActivity> _readOnlySelActivities = null;
        private DataGridSelectionMode _selectionMode;

        /// <summary>
        /// A callback method that can be used as a filter to return which activities should be filtered out from the gantt control.
        /// </summary>
        public FilterActivitesCallback FilterActivites;
        /// <summary>
        /// A callback method that can be used to determine the progress percentage on each task item.
        /// </summary>
        public CustomProgressCalculationCallback CustomProgressCalculation;

        /// <summary>
        /// A callback method that can be used to determine the default WBS ID for a newly created activity.
        /// </summary>
        public ProvideDefaultWBSIDHandler ProvideWBSID;

        private bool _valDepSetting = true;
        private bool _enfDepConstr = true;
        private IGanttTable _ganttTableInterface = null;
        private GanttTable _ganttTableImplementation = null;
        private GanttTaskItemsControl _taskItemsControlHost;

        /// <summary>
        /// Gets or sets the fill for the TaskItemBar.
        /// </summary>
        public System.Windows.Media.Brush TaskItemBarFill
        {
            get { return (System.Windows.Media.Brush)GetValue(TaskItemBarFillProperty); }
            set { SetValue(TaskItemBarFillProperty, value); }
        }

        /// <summary>
        /// Depedency property definition for the gantt control
        /// </summary>
        public static readonly DependencyProperty TaskItemBarFillProperty =
            DependencyProperty.Register("TaskItemBarFill", typeof(System.Windows.Media.Brush), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the fill for the TaskItemProgress.
        /// </summary>
        public System.Windows.Media.Brush TaskItemProgressFill
        {
            get { return (System.Windows.Media.Brush)GetValue(TaskItemProgressFillProperty); }
            set { SetValue(TaskItemProgressFillProperty, value); }
        }

        /// <summary>
        /// Depedency property definition for the gantt control
        /// </summary>
        public static readonly DependencyProperty TaskItemProgressFillProperty =
            DependencyProperty.Register("TaskItemProgressFill", typeof(System.Windows.Media.Brush), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the fill for the SummaryItemBar.
        /// </summary>
        public System.Windows.Media.Brush SummaryItemBarFill
        {
            get { return (System.Windows.Media.Brush)GetValue(SummaryItemBarFillProperty); }
            set { SetValue(SummaryItemBarFillProperty, value); }
        }

        /// <summary>
        /// Depedency property definition for the gantt control
        /// </summary>
        public static readonly DependencyProperty SummaryItemBarFillProperty =
            DependencyProperty.Register("SummaryItemBarFill", typeof(System.Windows.Media.Brush), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Depedency property definition for the gantt control
        /// </summary>
        public System.Windows.Media.Brush TaskItemBarStroke
        {
            get { return (System.Windows.Media.Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }

        /// <summary>
        /// Depedency property definition for the gantt control
        /// </summary>
        public static readonly DependencyProperty TaskItemBarStrokeProperty =
            DependencyProperty.Register("TaskItemBarStroke", typeof(System.Windows.Media.Brush), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Depedency property definition for the gantt control
        /// </summary>
        public System.Windows.Media.Brush SummaryItemBarStroke
        {
            get { return (System.Windows.Media.Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }

        /// <summary>
        /// Depedency property definition for the gantt control
        /// </summary>
        public static readonly DependencyProperty SummaryItemBarStrokeProperty =
            DependencyProperty.Register("SummaryItemBarStroke", typeof(System.Windows.Media.Brush), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Depedency property definition for the gantt control
        /// </summary>
        public ControlTemplate TaskBarAdornerTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarAdornerTemplateProperty); }
            set { SetValue(TaskBarAdornerTemplateProperty, value); }
        }

        /// <summary>
        /// Depedency property definition for the gantt control
        /// </summary>
        public static readonly DependencyProperty TaskBarAdornerTemplateProperty =
            DependencyProperty.Register("TaskBarAdornerTemplate", typeof(ControlTemplate), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Depedency property definition for the gantt control
        /// </summary>
        public ControlTemplate TaskBarBackgroundTemplate
        {
            get { return (ControlTemplate)GetValue(TaskBarBackgroundTemplateProperty); }
            set { SetValue(TaskBarBackgroundTemplateProperty, value); }
        }

        /// <summary>
        /// Depedency property definition for the gantt control
        /// </summary>
        public static readonly DependencyProperty TaskBarBackgroundTemplateProperty =
            DependencyProperty.Register("TaskBarBackgroundTemplate", typeof(ControlTemplate), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets the action manager that manages the undo/redo actions on the gantt control
        /// </summary>
        public GanttControlActionManager ActionManager
        {
            get;
            private set;
        }

        /// <summary>
        /// Determines if the activity effort should be adjusted when resource is assigned to a task. This property
        /// will only be taken into effect when the gantt control is in manual scheduling mode.
        /// </summary>
        public bool AdjustDurationOnAssignment { get; set; }

        /// <summary>
        /// Dependency property definition for whether thw dependency lines are readonly.
        /// </summary>
        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }

        /// <summary>
        /// Dependency property definition for whether the dependency lines are readonly.
        /// </summary>
        public static readonly DependencyProperty IsDepLinesReadOnlyProperty =
            DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttControl), new PropertyMetadata(false));

        /// <summary>
        /// Gets the data connection to manage the connection between the tasks and the resources.
        /// </summary>
        internal GanttControlDataConnection DataConnection { get; private set; }

        /// <summary>
        /// Depedency property definition for gantt control
        /// </summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register("Model", typeof(IGanttModel), typeof(GanttControl), new PropertyMetadata(null, ModelPropertyChanged));

        public IGanttModel Model
        {
            get { return (IGanttModel)GetValue(ModelProperty); }
            internal set { SetValue(ModelProperty, value); }
        }

        /// <summary>
        /// Detaches the handlers and disposes the previous model. The new model is not wired up
        /// here.
        /// </summary>
        private static void ModelPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null)
            {
                GanttControl g = (GanttControl)sender;
                ((IGanttModel)args.OldValue).ShouldEnforceDependencyConstraintsOnActivity -= g.Model_ShouldEnforceDependencyConstraints;

                // The ProvideWBSID handler is detached only if it is currently set. If it was
                // changed after subscribing, the old delegate stays attached until dispose.
                if (g.ProvideWBSID != null)
                {
                    ((IGanttModel)args.OldValue).ProvideDefaultWBSID -= g.ProvideWBSID;
                }

                ((IGanttModel)args.OldValue).Dispose();                
            }
        }

        internal void Model_ShouldEnforceDependencyConstraints(object sender, EnforceDependencyConstraintsEventArgs args)
        {
            if(ShouldEnforceDependencyConstraintsOnActivity != null)
            {
                ShouldEnforceDependencyConstraintsOnActivity(this, args);
            }
        }

        /// <summary>
        /// Gets or sets the project start date.
        /// </summary>
        public DateTime ProjectStartDate
        {
            get { return projectStartDate; }
            set
            {
                if (projectStartDate != value)
                {
                    projectStartDate = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the project end date.
        /// </summary>
        public DateTime ProjectEndDate
        {
            get { return projectEndDate; }
            set
            {
                if (projectEndDate != value)
                {
                    projectEndDate = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value that indicates whether the tasks should
        /// be scheduled from the project start date or end date
        /// </summary>
        public ScheduleFrom ScheduleFrom
        {
            get { return scheduleFrom; }
            set
            {
                if (scheduleFrom != value)
                {
                    scheduleFrom = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the value that indicates whether the user is allowed to reorder rows in the gantt table
        /// </summary>
        public bool CanUserReorderRows
        {
            get { return (bool)GetValue(CanUserReorderRowsProperty); }
            set { SetValue(CanUserReorderRowsProperty, value); }
        }

        /// <summary>
        /// Dependency property definition for whether the user is allowed to reorder rows in the gantt table
        /// </summary>
        public static readonly DependencyProperty CanUserReorderRowsProperty =
            DependencyProperty.Register("CanUserReorderRows", typeof(bool), typeof(GanttControl), new PropertyMetadata(true));

        /// <summary>
        /// Dependency property definition for custom template used by the source list view
        /// </summary>
        public ControlTemplate CustomSourceListViewTemplate
        {
            get { return (ControlTemplate)GetValue(CustomSourceListViewTemplateProperty); }
            set { SetValue(CustomSourceListViewTemplateProperty, value); }
        }

        /// <summary>
        /// Dependency property definition for custom template used by the source list view
        /// </summary>
        public static readonly DependencyProperty CustomSourceListViewTemplateProperty =
            DependencyProperty.Register("CustomSourceListViewTemplate", typeof(ControlTemplate), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Dependency property definition for self.This is to make the binding easier w.r.t WPF bindings.
        /// </summary>
        private GanttControl Self
        {
            get { return (GanttControl)GetValue(SelfProperty); }
            set { SetValue(SelfProperty, value); }
        }

        /// <summary>
        /// Dependency property definition for self.This is to make the binding easier w.r.t WPF bindings.
        /// </summary>
        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self", typeof(GanttControl), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// The Converter used to convert the list of Resources Assigned to a ";" separated string.
        /// </summary>
        public IValueConverter AssgnResourcesStringConverter
        {
            get;
            set;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GanttControl()
        {                       
            // The start date is assigned directly to the field, bypassing the setter.
            projectStartDate = DateTime.UtcNow.Date;

            DefaultStyleKey = typeof(GanttControl);          

            Self = this;
            // Recording is off during construction, so the defaults set below are not recorded as
            // undoable actions.
            ActionManager = new GanttControlActionManager() { EnableRecordingActions = false };
            HighlightBehavior = GanttHighlightBehavior.None;
            DataConnection = new GanttControlDataConnection(this);

            projectStartDate = DateTime.UtcNow.Date;
            ProjectEndDate = DateTime.UtcNow.Date + TimeSpan.FromDays(30);
            ValidateDependencySetting = true;
            EnforceDependencyConstraints = true;
            AutoCalculateSummaryTaskTimes = true;
            IsTaskReadOnlyBinding = null;
            CanShiftInProgressTasks = true;
            AdjustDurationOnAssignment = true;
            LagStringUnitsInHours = 1;
            AssignedResourcesBinding = new Binding("Resources");
            IDBinding = new Binding("ID");
            NameBinding = new Binding("Name");
            IndentLevelBinding = new Binding("IndentLevel");
            StartTimeBinding = new Binding("StartTime");
            EffortBinding = new Binding("Effort");
            PredecessorIndicesBinding = new Binding("PredecessorIndices");
            ProgressPercentBinding = new Binding("ProgressPercent");
            IsReadOnlyBinding = new Binding("IsReadOnly");
            IsStartTimeBlockedForCorrectionBinding = new Binding("IsStartTimeBlockedForCorrection");
            IsEndTimeBlockedForCorrectionBinding = new Binding("IsEndTimeBlockedForCorrection");
            DurationBinding = new Binding("Duration");

            _selActivities = new ObservableCollection<IActivity>();
            _selActivities.CollectionChanged += _selActivities_CollectionChanged;
            _readOnlySelActivities = new ReadOnlyObservableCollection<IActivity>(_selActivities);

            // Model is bound first, because the activity and dependency view bindings below
            // convert from Model.
            RefreshModelBinding();
            UpdateActivityViewsBinding();
            UpdateDepedencyViewsBinding();            

            Binding b = new Binding("Model.WorkTimeSchedule");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            this.SetBinding(GanttBase.WorkTimeScheduleProperty, b);

            b = new Binding("Model");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new ModelToResourcesListConverter();
            this.SetBinding(GanttResourcesProperty, b);
        }

        /// <summary>
        /// Model is derived from ItemsSource through a converter, so assigning ItemsSource rebuilds
        /// the model.
        /// </summary>
        internal void RefreshModelBinding()
        {
            Binding b = new Binding("ItemsSource");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new ItemsSourceToModelConverter(this);
            b.ConverterParameter = this;
            this.SetBinding(GanttControl.ModelProperty, b);
        }

        protected internal override IGanttTableBase GetGanttTable()
        {
            return IGanttTable;
        }        

        /// <summary>
        /// Returns false when either end time is blocked for correction. Otherwise, the
        /// CanShiftActivity handlers can veto by setting Cancel. With no handler attached, shifting
        /// is allowed.
        /// </summary>
        internal bool CanShiftActivityInternal(IActivity activity)
        {
            if (activity.IsStartTimeBlockedForCorrection || activity.IsEndTimeBlockedForCorrection)
            {
                return false;
            }

            if (CanShiftActivity != null)
            {
                CancellableActivityEventArgs args = new CancellableActivityEventArgs(activity);
                CanShiftActivity(this, args);
                return !args.Cancel;
            }

            return true;
        }

        /// <summary>
        /// Gets or sets the binding used to populate the AssignedResources column for tasks
        /// </summary>
        public Binding AssignedResourcesBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the ResourceName column
        /// </summary>
        public Binding ResourceNameBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the ResourceSchedule column
        /// </summary>
        public Binding ResourceScheduleBinding { get; set; }


        /// <summary>
        /// Gets or sets the binding used to provide the unique ID of the resource
        /// </summary>
        public Binding ResourceIDBinding
        {
            // Falls back to ResourceNameBinding when no ID binding is set, so resource names serve
            // as IDs.
            get
            {
                if (resourceIDBinding == null)
                {
                    return ResourceNameBinding;
                }
                return resourceIDBinding;
            }
            set
            {
                resourceIDBinding = value;
            }
        }

        /// <summary>
        /// Gets or sets the binding used to populate the ID column for activities
        /// </summary>
        public Binding IDBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the Name column for activities
        /// </summary>
        public Binding NameBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the Indent level for activities
        /// </summary>
        public Binding IndentLevelBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the StartTime for activities
        /// </summary>
        public Binding StartTimeBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the PreferredStartTime for activities
        /// </summary>
        public Binding PreferredStartTimeBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the Effort column for activities
        /// </summary>
        public Binding EffortBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the EndTime for activities
        /// </summary>
        public Binding EndTimeBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the PredecessorIndices column for activities
        /// </summary>
        public Binding PredecessorIndicesBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the ProgressPercent column for activities
        /// </summary>
        public Binding ProgressPercentBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the Schedule column for activities
        /// </summary>
        public Binding ScheduleBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the Description column for activities
        /// </summary>
        public Binding DescriptionBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the SortOrder column for activities
        /// </summary>
        public Binding SortOrderBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to populate the WBSID column for activities
        /// </summary>
        public Binding WBSIDBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to control whether activity is read only
        /// </summary>
        public Binding IsTaskReadOnlyBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to control the fill for the activity
        /// </summary>
        public BindingBase TaskColorsBinding
        {
            get { return (BindingBase)GetValue(TaskColorsBindingProperty); }
            set { SetValue(TaskColorsBindingProperty, value); }
        }

        /// <summary>
        /// Depedency property definition for gantt control
        /// </summary>
        public static readonly DependencyProperty TaskColorsBindingProperty =
            DependencyProperty.Register("TaskColorsBinding", typeof(BindingBase), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets the binding used to populate the IsReadOnly column for activities
        /// </summary>
        public Binding IsReadOnlyBinding
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the binding used to populate the IsStartTimeBlockedForCorrection column for activities
        /// </summary>
        public Binding IsStartTimeBlockedForCorrectionBinding
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the binding used to populate the IsEndTimeBlockedForCorrection column for activities
        /// </summary>
        public Binding IsEndTimeBlockedForCorrectionBinding
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the binding used to populate the Duration column for activities
        /// </summary>
        public Binding DurationBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to control the visibility of the dependency line
        /// </summary>
        public Binding DependencyLineVisibilityBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to control the content of the tool tip that appears
        /// when you hover over an activity or dependency
        /// </summary>
        public Binding ActivityToolTipContentBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to control the content of the popup that appears when
        /// the activity is being moved
        /// </summary>
        public Binding ActivityMovingPopupContentBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to control the content of the popup that appears when
        /// the activity is being resized
        /// </summary>
        public Binding ActivityResizePopupContentBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to control the content of the popup that appears when
        /// the dependency is being created
        /// </summary>
        public Binding ActivityConnectingPopupContentBinding { get; set; }

        /// <summary>
        /// Gets or sets the binding used to control the content of the tool tip that appears
        /// when you hover over an dependency
        /// </summary>
        public Binding DependencyToolTipContentBinding { get; set; }

        /// <summary>
        /// Sets up binding on the tool tip to a value that is given by passing the model
        /// instance through the PropertyToTemplateConverter used while setting the custom template
        /// </summary>
        /// <param name="toolTip">the tooltip to set the binding on</param>
        /// <param name="contentProviderBinding">the binding holding the PropertyToTemplateConverter</param>
        /// <param name="dataContext"></param>
        public static void InitCustomToolTip(ToolTip toolTip, Binding contentProviderBinding, object dataContext)
        {
            // When contentProviderBinding is null, the content is left as is and only the
            // visibility binding is set.
            if (toolTip == null)
            {
                return;
            }

            // Uses the converter and path of the provided binding, but passes the data context as
            // the converter parameter.
            if (contentProviderBinding != null)
            {
                Binding b = new Binding()
                {
                    Converter = contentProviderBinding.Converter,
                    ConverterParameter = dataContext,
                    Path = contentProviderBinding.Path
                };

                toolTip.SetBinding(System.Windows.Controls.ToolTip.ContentProperty, b);
            }

            // Hides the tooltip when it has no content.
            Binding visBind = new Binding("Content")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                Converter = new NullToVisibilityConverter()
            };
            toolTip.SetBinding(System.Windows.Controls.ToolTip.VisibilityProperty, visBind);
        }

        /// <summary>
        /// Sets up the data context bindings required for the custom popup content
        /// </summary>
        /// <param name="popup">the popup to update</param>
        /// <param name="contentControl">the content control within which the content is presented</param>
        /// <param name="contentProviderBinding">the PropertyToTemplateConverter as the binding</param>
        public static void InitCustomPopup(Popup popup, ContentControl contentControl, Binding contentProviderBinding)
        {
            if (popup == null || contentControl == null)
            {
                return;
            }

            //first clear datacontext
            popup.DataContext = null;

            if (contentProviderBinding != null)
            {
                // The content binding is rebuilt on every DataContext change, so the converter
                // parameter always matches the current item. A null DataContext keeps the last
                // content.
                popup.DataContextChanged += (sender, args) =>
                {
                    if (popup.DataContext != null)
                    {
                        Binding b = new Binding()
                        {
                            Converter = contentProviderBinding.Converter,
                            ConverterParameter = popup.DataContext,
                            Path = contentProviderBinding.Path
                        };

                        contentControl.SetBinding(ContentControl.ContentProperty, b);
                    }
                }; 
            }

            Binding visBind = new Binding("Content")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                Converter = new NullToVisibilityConverter()
            };
            contentControl.SetBinding(ContentControl.VisibilityProperty, visBind);
        }

        /// <summary>
        /// This mirrors changes to the selected activities onto the activity views. Old items are
        /// checked with Contains first, because their views may already have been removed.
        /// </summary>
        private void _selActivities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ActivityViews == null)
                return;

            if (e.OldItems != null)
            {
                foreach (IActivity act in e.OldItems)
                {
                    if (ActivityViews.Contains(act))
                    {
                        GanttActivityView gav = ActivityViews[act] as GanttActivityView;
                        if (gav != null)
                            gav.IsSelected = false;
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (IActivity act in e.NewItems)
                {
                    GanttActivityView gav = ActivityViews[act] as GanttActivityView;
                    if (gav != null)
                        gav.IsSelected = true;
                }
            }
        }

        private void GanttTableGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection events routed up from nested selectors inside the table are ignored, so
            // only real row selection changes are handled.
            if (e.OriginalSource != GanttTable)
                return;
            if (e.RemovedItems != null)
            {
                foreach (GanttActivityView gav in e.RemovedItems)
                    _selActivities.Remove(gav.Activity);
            }
            if (e.AddedItems != null)
            {
                foreach (GanttActivityView gav in e.AddedItems)
                {
                    // Activities without a current view are not added, so the selected list refers
                    // only to visible rows.
                    if(ActivityViews.Contains(gav.Activity))
                        _selActivities.Add(gav.Activity);
                }
            }

            OnSelectionChanged(e);
        }

        protected void OnSelectionChanged(SelectionChangedEventArgs args)
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, args);
            }
        }

        /// <summary>
        /// Provides the list of activities that are currently selected in the gantt control
        /// </summary>
        public ReadOnlyObservableCollection<IActivity> SelectedActivities
        {
            // Null until a table is attached, even though the backing collection always exists.
            get
            {
                if (IGanttTable != null)
                {
                    return _readOnlySelActivities;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets or sets the first selected activity in the gantt control
        /// </summary>
        public IActivity SelectedActivity
        {
            get
            {
                if (IGanttTable != null && IGanttTable.SelectedItem != null)
                {
                    // Assumes the selected item is an IActivityView. Any other item would make the
                    // cast null and this access throw.
                    return (IGanttTable.SelectedItem as IActivityView).Activity;
                }
                return null;
            }
            set
            {
                if (IGanttTable != null)
                {
                    if (value != null)
                        IGanttTable.SelectedItem = ActivityViews[value];
                    else
                        IGanttTable.SelectedItem = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the GanttControl's SelectionMode property. This property controls whether single or multiple 
        /// activities can be selected. As long as the SelectedItem or SelectedActivity property was not accessed 
        /// and not all the selected cells are in the same row, it is permissible for this property to be changed 
        /// to a value that does not support multiple selection.
        /// </summary>
        public DataGridSelectionMode SelectionMode
        {
            get { return _selectionMode; }
            set
            {
                if (_selectionMode != value)
                {
                    _selectionMode = value;
                    if (IGanttTable != null)
                    {
                        IGanttTable.SelectionMode = _selectionMode;
                    }
                }
            }
        }

        /// <summary>
        /// Event which signals whenever selection has changed in the gantt table
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// In Extended mode, holding Ctrl toggles the item within the multi-selection. Without
        /// Ctrl, or in other modes, the selection is replaced by the item.
        /// </summary>
        internal void SelectItem(object item)
        {
            if (IGanttTable != null)
            {
                if (IGanttTable.SelectionMode == DataGridSelectionMode.Extended)
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (IGanttTable.SelectedItems.Contains(item))
                        {
                            IGanttTable.SelectedItems.Remove(item);
                        }
                        else
                        {
                            IGanttTable.SelectedItems.Add(item);
                        }
                        return;
                    }
                }

                IGanttTable.SelectedItem = item;
            }
        }

        /// <summary>
        /// API to be called by view objects, when the activity time changes on user interaction.
        /// </summary>
        /// <param name="activity">The activity which has changed time.</param>
        /// <param name="type">Type of change of time on activity.</param>
        /// <param name="setTime">The start/end time to be set on the activity. This is raised by gantt control as
        /// an EM in args. The actual activity might potentially have different start/end time after gantt control has
        /// processed activity time change.</param>
        internal void RaiseActivityTimeChanged(IActivity activity, ActivityTimeChangeType type, DateTime setTime)
        {
            OnActivityTimeChanged(activity, type, setTime);
        }

        protected virtual void OnActivityTimeChanged(IActivity activity, ActivityTimeChangeType type, DateTime setTime)
        {
            if (ActivityTimeChanged != null)
            {
                ActivityTimeChanged(this, new ActivityTimeChangedEventArgs(activity, type, setTime));
            }
        }

        public event EventHandler<ActivityTimeChangedEventArgs> ActivityTimeChanged;

        /// <summary>
        /// Options to be used while filtering activities.
        /// </summary>
        public FilterOptions FilterOptions { get; set; }

        /// <summary>
        /// Fires when gantt control initiates request to the application to enforce dependency constraints involving
        /// a specific activity (PotentialEnforcer). The gantt control asks the application whether the activities involved in
        /// dependency constraints can be shifted. If the ShouldEnforcePredecessor is set to true in the perticular dependency's
        /// args, that gantt control should correct the predecessor or the successor activity in order to enforce the dependency
        /// relationships between activities. In certain cases gantt control might ask the application to correct both, 
        /// predecessor and successor activity. After correcting both activities, gantt control checks the dependency once more
        /// to ensure that the dependency is met.
        /// </summary>
        public event ShouldEnforceDependencyConstraintsHandler ShouldEnforceDependencyConstraintsOnActivity;

        /// <summary>
        /// Fires when activity is ready to shift as a result of dependency constraints enforcement.
        /// </summary>
        public event EventHandler<CancellableActivityEventArgs> CanShiftActivity;

        /// <summary>
        /// Filters activities in the model based on the filtering options and filtering criteria.
        /// </summary>
        ///
        /// <remarks>
        /// If custom filtering is required, set the callback FilterActivites.
        /// </remarks>
        public void Filter()
        {
            // Filtering replaces the visible set, so both view lists are disposed and rebound from
            // the model.
            if (Model != null)
            {
                Model.Filter(FilterActivites, FilterOptions);
                UpdateActivityViewsBinding();
                UpdateDepedencyViewsBinding();
            }
        }

        /// <summary>
        /// Resets all the filters applied in the model
        /// </summary>
        public void ResetFilters()
        {
            if (Model != null)
            {
                Model.Filter(null, null);
                UpdateActivityViewsBinding();
                UpdateDepedencyViewsBinding();
            }
        }

        /// <summary>
        /// The old list is disposed before the binding is replaced, which creates a new list from
        /// the converter.
        /// </summary>
        private void UpdateActivityViewsBinding()
        {
            if (ActivityViews != null)
            {
                ActivityViews.Dispose();
            }

            Binding b = new Binding("Model");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new ModelToListConverter(this);
            this.SetBinding(ActivityViewsProperty, b);
        }

        private void UpdateDepedencyViewsBinding()
        {
            if (DependencyViews != null)
            {
                DependencyViews.Dispose();
            }

            Binding b = new Binding("Model");
            b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
            b.Converter = new ModelToDependenciesListConverter(this);
            this.SetBinding(DependencyViewsProperty, b);
        }

        /// <summary>
        /// Gets or sets the ItemSource to be used as the source of the resources. 
        /// Setting this property will automatically update the UI to show the custom source list view.
        /// </summary>
        ///
        /// <remarks>
        /// The options in the source list will be displayed based on value of the dependency property, ResourceNameBinding.
        /// 
        /// GanttControl.ItemsSource doesnt return what was set by the user. Use GanttResources.ItemsSource instead.
        /// </remarks>
        ///
        /// <value>
        /// The ItemsSource.
        /// </value>
        public System.Collections.IEnumerable ResourceItemsSource { get; set; }

        /// <summary>
        /// Gets the resources collection backing the gantt control.
        /// </summary>
        public GanttResourcesCollection GanttResources
        {
            get { return (GanttResourcesCollection)GetValue(GanttResourcesProperty); }
            private set { SetValue(GanttResourcesProperty, value); }
        }

        internal static readonly DependencyProperty GanttResourcesProperty =
            DependencyProperty.Register("GanttResources", typeof(GanttResourcesCollection), typeof(GanttControl), new PropertyMetadata(null));

        public GanttFlatActivitiesList ActivityViews
        {
            get { return (GanttFlatActivitiesList)GetValue(ActivityViewsProperty); }
            set { SetValue(ActivityViewsProperty, value); }
        }

        public static readonly DependencyProperty ActivityViewsProperty =
            DependencyProperty.Register("ActivityViews", typeof(GanttFlatActivitiesList), typeof(GanttControl), new PropertyMetadata(null, ActivityViewsChanged));

        public GanttFlatDependenciesList DependencyViews
        {
            get { return (GanttFlatDependenciesList)GetValue(DependencyViewsProperty); }
            private set { SetValue(DependencyViewsProperty, value); }
        }

        public static readonly DependencyProperty DependencyViewsProperty =
            DependencyProperty.Register("DependencyViews", typeof(GanttFlatDependenciesList), typeof(GanttControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets whether dependency constraints in the gantt chart are enforced. 
        /// Constraints are checked when user moves or resizes activities or tries to link two activities with dependency.
        /// </summary>
        public bool EnforceDependencyConstraints
        {
            get { return _enfDepConstr; }
            set
            {
                if (_enfDepConstr != value)
                {
                    _enfDepConstr = value;

                    if (Model != null)
                        Model.EnforceDependencyConstraints = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets whether dependency is validated before creating it in the gantt chart.
        /// This setting affects dependency creation through activity connection point drags or by setting the PredecessorIndices Property.
        /// </summary>
        public bool ValidateDependencySetting
        {
            get { return _valDepSetting; }
            set
            {
                if (_valDepSetting != value)
                {
                    _valDepSetting = value;

                    if (Model != null)
                        Model.ValidateDependencySetting = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets what the lag string ("lag%") represents when specified on task dependencies. 
        /// If a value of "1" is set, then "1%" would represent one hour. If a value of "8" is set then, "100%" would represent a full day.
        /// </summary>
        public double LagStringUnitsInHours { get; set; }

        /// <summary>
        /// Gets or sets whether task times are calculated based on the minimum start and maximum end time of all the child tasks under the current node.
        /// </summary>
        public bool AutoCalculateSummaryTaskTimes { get; set; }

        /// <summary>
        /// Gets or sets whether tasks that are already in-progress
        /// can be moved or resized. If this property is set to false, the user will be required to update the progress indicators
        /// in order to move or resize the in-progress activities
        /// </summary>
        public bool CanShiftInProgressTasks { get; set; }

        public override void OnApplyTemplate()
        {
            GetTemplateChild("GanttTableContainerContentControl");

            base.OnApplyTemplate();
        }

        public event EventHandler<NotifyCollectionChangedEventArgs> GanttActivitiesCollectionChanged;

        private void ActivitiesList_OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            GanttActivitiesCollectionChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Handlers are moved from the old list to the new one, so a replaced list no longer raises
        /// events here.
        /// </summary>
        private static void ActivityViewsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            GanttControl g = (GanttControl)sender;
            if (args.OldValue != null)
            {
                GanttFlatActivitiesList list = (GanttFlatActivitiesList)args.OldValue;
                list.RowVisiblityChanged -= g.ActivitiesList_OnRowVisibilityChanged;
                list.CollectionChanged -= g.ActivitiesList_OnCollectionChanged;
            }
            if (args.NewValue != null)
            {
                GanttFlatActivitiesList list = (GanttFlatActivitiesList)args.NewValue;
                list.RowVisiblityChanged += g.ActivitiesList_OnRowVisibilityChanged;
                list.CollectionChanged += g.ActivitiesList_OnCollectionChanged;
            }
        }

        private void ActivitiesList_OnRowVisibilityChanged(object sender, EventArgs e)
        {
            IGanttTable?.UpdateVerticalScrollBar();
        }

        public GanttTable GanttTable
        {
            get
            {
                return _ganttTableImplementation;
            }
        }

        public IGanttTable IGanttTable
        {
            get
            {
                return _ganttTableInterface;
            }
            // Assigning a different table also updates the concrete GanttTable reference, which is
            // null for other IGanttTable types. It also raises TemplateApplied, once the chart is
            // present as well.
            private set
            {
                if (_ganttTableInterface != value)
                {
                    _ganttTableInterface = value;
                    _ganttTableImplementation = value as GanttTable;

                    RaiseTemplateApplied();
                }
            }
        }

        protected override bool CanRaiseTemplateApplied()
        {
            if (IGanttTable != null && GanttChart != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets nearest valid start and finish times for given effort and schedule.
        /// </summary>
        /// <param name="startTime">Start time for which to find nearest valid times.</param>
        /// <param name="effort">Effort.</param>
        /// <param name="schedule">Schedule.</param>
        /// <param name="adjustedStart">Nearest valid start time.</param>
        /// <param name="adjustedFinish">Nearest valid finish time.</param>
        /// 
        /// <remarks>
        /// In case given schedule is not continous, nearest valid times may disrupt given effort.
        /// </remarks>
        public void ConvertToValidTimes(DateTime startTime, TimeSpan effort, WorkTimeSchedule schedule, ref DateTime adjustedStart, ref DateTime adjustedFinish)
        {
            // Without a model, the effort is treated as continuous time from startTime, and the
            // schedule is ignored.
            if (Model != null)
            {
                Model.ConvertToValidTimes(startTime, effort, schedule, ref adjustedStart, ref adjustedFinish);
            }
            else
            {
                adjustedStart = startTime;
                //even if the activity is unscheduled, the schedule would be continuous.
                adjustedFinish = adjustedStart + effort;
            }
        }

        public void NotifyGanttTableLoad(IGanttTable ganttTable)
        {
            IGanttTable = ganttTable;
            SetupScrollBarBindings();
        }

        public void NotifyGanttTableTemplateApplied(IGanttTable ganttTable)
        {
            IGanttTable = ganttTable;
        }

        /// <summary>
        /// Subscribes each time it is called, so calling it again for the same table adds duplicate
        /// handlers.
        /// </summary>
        internal void SetupScrollBarBindings()
        {
            if (IGanttTable != null)
            {
                IGanttTable.SelectionMode = SelectionMode;
                IGanttTable.SelectionChanged += GanttTableGrid_SelectionChanged;

                //FIX for 13901
                if (IGanttTable.VerticalScrollBar != null)
                {   
                    IGanttTable.VerticalScrollBar.ValueChanged += VerticalScrollBar_ValueChanged;

                    //listen for changes to scrolling according to IsDeferredScrolling, and synchronize the scrollChart with the table scrollViewer
                    //when the Scrollchanged event fires
                    IGanttTable.AsControl.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ScrollChangedEventHandler));

                    //FIX for 16590
                    IGanttTable.HorizontalScrollBar.ValueChanged += HorizontalScrollBar_ValueChanged;

                    //listen for changes to scrolling according to IsDeferredScrolling, and synchronize the scrollChart with the table scrollViewer
                    //when the Scrollchanged event fires
                    IGanttTable.AsControl.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(ScrollChangedEventHandler));
                }
            }
        }

        private void ScrollChangedEventHandler(object sender, ScrollChangedEventArgs e)
        {
            // With deferred scrolling, the ScrollChanged event carries the final offset, so the
            // chart is synchronized here instead of on each ValueChanged.
            if (ScrollViewer.GetIsDeferredScrollingEnabled(IGanttTable.AsControl))
            {
                if (e.VerticalChange != 0)
                {
                    VerticalScrollBarChangedCommon(IGanttTable.VerticalScrollBar, e.VerticalOffset);
                }
            }
        }

        private void VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            // With live scrolling, each scroll bar value change synchronizes the chart directly.
            if (IGanttTable.AsControl != null && !ScrollViewer.GetIsDeferredScrollingEnabled(IGanttTable.AsControl))
            {
                VerticalScrollBarChangedCommon(sender as ScrollBar, e.NewValue);
            }
        }

        private void HorizontalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            if (IGanttTable.AsControl != null && ScrollViewer.GetIsDeferredScrollingEnabled(IGanttTable.AsControl))
            {
                IGanttTable.HorizontalScrollViewer.ScrollToHorizontalOffset(e.NewValue);
            }
        }

        protected override void OnWorkTimeScheduleChanged()
        {
            base.OnWorkTimeScheduleChanged();
            if (Model != null)
            {
                Model.WorkTimeSchedule = WorkTimeSchedule;
            }
        }

        /// <summary>
        /// Removes an activity
        /// </summary>
        /// <param name="activityId">The unique ID of the activity to be removed</param>
        /// <returns>a reference to the activity that was removed along with all its child activities</returns>
        public List<IActivity> RemoveActivity(int activityId)
        {
            // DelayUpdates batches the view and model changes into one refresh. An unknown id
            // throws before anything is changed.
            using (new DelayUpdates())
            {
                IActivity act = Model[activityId];
                if (act == null)
                {
                    throw new Exception(string.Format("An activity corresponding to the specified id: {0}, could not be found", activityId));
                }

                List<IActivity> removed = new List<IActivity>();
                // The list is built before removal, so the caller gets the activity and all of its
                // descendants, visible or not.
                BuildActivityHierarchyList(act, removed);

                IActivity actParent = act.Parent;
                if (ActivityViews.Contains(act))
                {
                    IActivityView av = ActivityViews[act];
                    int viewIndex = ActivityViews.IndexOf(av);
                    // Views are removed before the model activity. Child views are removed only
                    // when expanded, since collapsed children have no views in the list.
                    RecursivelyRemoveViews(av);
                }
                Model.RemoveActivity(actParent, act);

                // Sibling sort order is renumbered under the former parent, or under the root when
                // the parent is null.
                Model.UpdateSortOrderFrom(actParent);

                return removed;
            }
        }

        private void BuildActivityHierarchyList(IActivity activity, List<IActivity> list)
        {
            list.Add(activity);
            foreach (IActivity child in activity.ChildActivities)
            {
                BuildActivityHierarchyList(child, list);
            }
        }

        private void RecursivelyRemoveViews(IActivityView view)
        {
            if (view.IsExpanded)
            {
                foreach (IActivity child in view.Activity.ChildActivities)
                {
                    if (ActivityViews.Contains(child))
                    {
                        IActivityView childView = ActivityViews[child];
                        RecursivelyRemoveViews(childView);
                    }
                }
            }
            view.ReparentView(null);
            ActivityViews.RemoveAndDispose(view);
        }

        /// <summary>
        /// Checks whether the view can become a child of the nearest earlier row one level up. The
        /// activity's duration must fit within the parent's allowed window. If the child starts
        /// before the parent or ends after it, either the child must be able to move inside the
        /// parent, or the parent must be able to stretch to cover it. The first row can never be
        /// indented.
        /// </summary>
        public bool CanIndent(IActivityView activityView)
        {
            int destIndex = ActivityViews.IndexOf(activityView);

            if (destIndex <= 0)
            {
                return false;
            }

            IActivity movedActivity = activityView.Activity;
            IActivity parent = GetParentableActivityView(destIndex - 1, activityView.IndentLevel)?.Activity;

            if (parent == null)
            {
                return false;
            }

            // Constraints are recalculated before MinStartTime and MaxEndTime are read, so the
            // checks below use current bounds.
            parent.RecalcTimeConstraints(false);

            //Fix for 6503, final duration of parent task should be within the start and end time constraints.
            //Check whether this parentable activity is within the duration limit.
            TimeSpan finalParentDur = parent.CalcDuration(parent.MinStartTime, parent.MaxEndTime);
            // The child cannot fit inside the widest span the parent can reach, so indenting would
            // break the parent's constraints.
            if (movedActivity.Duration > finalParentDur)
            {
                return false;
            }

            movedActivity.RecalcTimeConstraints(false);

            // The child starts before the parent. If the parent's start is fixed, the child must
            // be able to move to the parent's start and still end within its own MaxEndTime.
            if (movedActivity.StartTime < parent.StartTime)
            {
                if (parent.IsStartTimeBlockedForCorrection)
                {
                    if (movedActivity.MaxStartTime < parent.StartTime)
                    {
                        return false;
                    }
                    if (movedActivity.CalcEndTime(parent.StartTime) > movedActivity.MaxEndTime)
                    {
                        return false;
                    }
                }
                else
                {
                    // If the parent can move but the child is fixed, the parent must be able to
                    // move back to the child's start.
                    if (movedActivity.IsStartTimeBlockedForCorrection)
                    {
                        if (parent.MinStartTime > movedActivity.StartTime)
                        {
                            return false;
                        }
                    }
                    else if (parent.MinStartTime > movedActivity.StartTime)
                    {
                        if (movedActivity.MaxStartTime < parent.MinStartTime)
                        {
                            return false;
                        }
                        if (movedActivity.CalcEndTime(parent.MinStartTime) > movedActivity.MaxEndTime)
                        {
                            return false;
                        }
                    }

                    // A parent with no children yet takes the child's span. So its earliest end
                    // must not fall after the child's end unless its end is fixed.
                    if (!parent.IsParent && !parent.IsEndTimeBlockedForCorrection && parent.MinEndTime > movedActivity.EndTime)
                    {
                        return false;
                    }
                }
            }

            // This is the mirror of the start-time checks, applied when the child ends after the
            // parent.
            if (movedActivity.EndTime > parent.EndTime)
            {
                if (parent.IsEndTimeBlockedForCorrection)
                {
                    if (movedActivity.MinEndTime > parent.EndTime)
                    {
                        return false;
                    }
                    if (movedActivity.CalcStartTime(parent.EndTime) < movedActivity.MinStartTime)
                    {
                        return false;
                    }
                }
                else
                {
                    if (movedActivity.IsEndTimeBlockedForCorrection)
                    {
                        if (parent.MaxEndTime < movedActivity.EndTime)
                        {
                            return false;
                        }
                    }
                    else if (parent.MaxEndTime < movedActivity.EndTime)
                    {
                        if (movedActivity.MinEndTime > parent.MaxEndTime)
                        {
                            return false;
                        }
                        if (movedActivity.CalcStartTime(parent.MaxEndTime) < movedActivity.MinStartTime)
                        {
                            return false;
                        }
                    }
                    if (!parent.IsParent && !parent.IsStartTimeBlockedForCorrection && parent.MaxStartTime < movedActivity.StartTime)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Makes the view the last child of the nearest earlier row that sits one level up. A
        /// collapsed parent gets the activity appended. An expanded parent gets it after the last
        /// visible child row found above the view. All of this runs inside DelayUpdates, so the
        /// table refreshes once.
        /// </summary>
        public void Indent(IActivityView activityView)
        {
            int destIndex = ActivityViews.IndexOf(activityView);

            if (destIndex > 0)
            {
                IActivityView parent = GetParentableActivityView(destIndex - 1, activityView.IndentLevel);
                if (parent != null)
                {
                    using (new DelayUpdates())
                    {
                        Model.PrepareParenting(parent.Activity, activityView.Activity);

                        ResourceAssignmentCollection assignCollection = parent.Activity.Assignments;
                        if (assignCollection != null)
                        {
                            // If the parent has any assignment not at 100 allocation units, every
                            // assignment is replaced by a fresh one for the same resource. The
                            // resource list is kept as is.
                            if (assignCollection.Any(assignment => assignment.AllocationUnits != 100))
                            {
                                List<ResourceAssignment> assignments = assignCollection.Select(assignment => new ResourceAssignment(assignment.Resource)).ToList();
                                assignCollection.Clear();

                                foreach (ResourceAssignment assign in assignments)
                                {
                                    assignCollection.Add(assign);
                                }
                            }
                        }

                        int insertIndex = 0;

                        if (!parent.IsExpanded)
                        {
                            insertIndex = parent.Activity.ChildActivities.Count;
                        }
                        else
                        {
                            // This searches backward from the row above for the nearest row one
                            // level deeper than the view, which is the parent's last visible
                            // child. If none is found, insertIndex stays 0 and the activity
                            // becomes the first child.
                            int childIndex = LookForViewWithIndentLevel(activityView.IndentLevel + 1, destIndex - 1, false);
                            if (childIndex != -1)
                            {
                                insertIndex = parent.Activity.ChildActivities.IndexOf(ActivityViews[childIndex].Activity) + 1;
                            }
                        }

                        parent.Activity.RecalcTimeConstraints(false);
                        ReparentActivity(activityView, parent, insertIndex);

                        // Times are adjusted only after the activity has been reparented, so the
                        // new parent is in place first.
                        activityView.Activity.AdjustIndentTimes(parent.Activity);

                        activityView.ReparentView(parent);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the activity from its current parent or from the root list, then inserts it
        /// under newParent at newIndex. A negative newIndex appends. The return value is the index
        /// just after the inserted activity, so callers can chain inserts and keep the moved items
        /// in order.
        /// </summary>
        private int ReparentActivity(IActivityView activityView, IActivityView newParent, int newIndex)
        {
            int insertIndex = -1;

            if (activityView.ParentActivity != null)
            {
                insertIndex = activityView.ParentActivity.ChildActivities.IndexOf(activityView.Activity);
                activityView.ParentActivity.ChildActivities.Remove(activityView.Activity);
            }
            else
            {
                insertIndex = Model.Activities.IndexOf(activityView.Activity);
                Model.Activities.Remove(activityView.Activity);
            }

            // The preferred start time is reapplied while the activity is detached and before it
            // gets its new parent.
            Model.ApplyPreferredStartTimeOnActivity(activityView.Activity, activityView.Activity.PreferredStartTime);

            // When the view stays under the same parent and moves down, its removal above shifted
            // later siblings up by one, so the target index drops by one. Example: child at 1
            // moved to 4 lands at 3 after the removal.
            if (newParent == activityView.ParentView && newIndex > insertIndex)
            {
                newIndex--;
            }

            if (newParent != null)
            {
                // A negative index appends at the end of the parent's children. The returned count
                // equals the index after the appended item.
                if (newIndex < 0)
                {
                    newParent.Activity.ChildActivities.Add(activityView.Activity);
                    return newParent.Activity.ChildActivities.Count;
                }
                else
                {
                    newParent.Activity.ChildActivities.Insert(newIndex, activityView.Activity);
                    return newIndex + 1;
                }
            }
            else
            {
                // At root level a negative index is clamped to 0, so the activity goes to the top
                // of the root list instead of the end.
                if (newIndex < 0)
                {
                    newIndex = 0;
                }
                Model.Activities.Insert(newIndex, activityView.Activity);
                return newIndex + 1;
            }
        }

        /// <summary>
        /// Moves the view up one level. It is placed right after its former parent, or after the
        /// nearest level-0 row when it was at level 1. Following rows at the old level then become
        /// its children. All of this is batched in one DelayUpdates so the table is not refreshed
        /// per change.
        /// </summary>
        public void Outdent(IActivityView activityView)
        {
            //FIX for 6508, we should not update individual changes...instead...update all changes once....
            using (new DelayUpdates())
            {
                int destIndex = ActivityViews.IndexOf(activityView);
                int level = activityView.IndentLevel;

                if (destIndex > 0 && level > 0)
                {
                    if (level > 1)
                    {
                        IActivityView parent = GetParentableActivityView(destIndex - 1, level - 2);
                        if (parent != null)
                        {
                            // If the former parent is not found among the grandparent's children,
                            // -1 is passed on, and ReparentActivity appends.
                            int indexToInsertAt = parent.Activity.ChildActivities.IndexOf(activityView.ParentActivity);
                            if (indexToInsertAt != -1)
                            {
                                indexToInsertAt += 1;
                            }
                            ReparentActivity(activityView, parent, indexToInsertAt);

                            activityView.ReparentView(parent);
                        }
                    }
                    else if (level == 1)
                    {
                        int destFirstLevelIndex = LookForViewWithIndentLevel(0, destIndex - 1, false);
                        int indexToInsertAt = Model.Activities.IndexOf(ActivityViews[destFirstLevelIndex].Activity) + 1;

                        ReparentActivity(activityView, null, indexToInsertAt);
                        activityView.ReparentView(null);
                    }

                    //outdent child tasks.
                    List<int> toBeMadeChildren = GetActivitiesToBeMadeChildren(destIndex + 1, level);
                    // Indices were collected before reparenting, so they are resolved against a
                    // snapshot taken now rather than the live list, which may shift during the
                    // moves.
                    List<IActivityView> lessIndentViews = ActivityViews.ToList();
                    foreach (int childIndex in toBeMadeChildren)
                    {
                        // -1 appends each one, keeping the order of the rows.
                        ReparentActivity(lessIndentViews[childIndex], activityView, -1);
                        lessIndentViews[childIndex].ReparentView(activityView);
                    }
                }

                Model.ApplyPreferredStartTimeOnActivity(activityView.Activity, activityView.Activity.PreferredStartTime);
            }
        }

        public void CollapseAll(bool isIncludeZeroLevel = true)
        {
            foreach (IActivity act in Model.Activities)
            {
                CollapseAllRecursive(act, isIncludeZeroLevel);
            }
        }

        /// <summary>
        /// Only activities that have a view are visited. Children of collapsed nodes have no view
        /// and are not collapsed.
        /// </summary>
        private void CollapseAllRecursive(IActivity activity, bool isIncludeZeroLevel= true)
        {
            if (ActivityViews.Contains(activity))
            {
                IActivityView activityView = ActivityViews[activity];

                foreach (IActivity act in activityView.Activity.ChildActivities)
                {
                    CollapseAllRecursive(act, isIncludeZeroLevel);
                }
                
                // Only the parent with ID 0 follows isIncludeZeroLevel. It stays expanded when
                // that flag is false, and every other parent collapses. Children are handled
                // first, so the return skips nothing below.
                if (activityView.Activity.ID == 00 && activityView.IsParent)
                {
                    activityView.IsExpanded = !isIncludeZeroLevel;
                    return;
                }


                if (activityView.IsParent)
                {
                    activityView.IsExpanded = false;
                }
            }
        }

        public void ExpandAll()
        {
            foreach (IActivity act in Model.Activities)
            {
                ExpandAllRecursive(act);
            }
        }

        /// <summary>
        /// A parent is expanded before its children are visited, so their views exist when they are
        /// looked up.
        /// </summary>
        private void ExpandAllRecursive(IActivity activity)
        {
            if (ActivityViews.Contains(activity))
            {
                IActivityView activityView = ActivityViews[activity];

                if (activityView.IsParent)
                {
                    activityView.IsExpanded = true;
                }

                foreach (IActivity act in activityView.Activity.ChildActivities)
                {
                    ExpandAllRecursive(act);
                }
            }
        }

        public void BringTaskIntoView(IActivityView selectedView)
        {
            //find the start time of the activity
            if (selectedView != null)
            {
                DateTime start = selectedView.Activity.StartTime;

                //bring the start time into view
                if (GanttChart == null)
                {
                    throw new Exception("The GanttChart is not loaded yet. Call this method after the GanttChart loads.");
                }

                GanttChart.BringTimeIntoView(start);

            }
        }

        /// <summary>
        /// Returns the view index of the deepest last visible descendant. That is the final row of
        /// the subtree under destview. Filtered-out children are skipped. A collapsed or childless
        /// view returns its own index.
        /// </summary>
        public int GetIndexOfLastDescendant(IActivityView destview)
        {
            if (destview.Activity.ChildActivities.Count > 0 && destview.IsExpanded)
            {
                IActivity lastDescendant = GetLastUnfilteredOutActivity(destview.Activity);

                if (lastDescendant != null)
                {
                    IActivityView view = ActivityViews[lastDescendant];
                    int index = GetIndexOfLastDescendant(view);
                    if (index != -1)
                    {
                        return index;
                    }
                    else
                    {
                        return ActivityViews.IndexOf(view);
                    }
                }
            }

            return ActivityViews.IndexOf(destview);
        }

        /// <summary>
        /// Scans from the last child backward and returns the first one not filtered out. Returns
        /// null when all children are filtered out.
        /// </summary>
        private IActivity GetLastUnfilteredOutActivity(IActivity parent)
        {
            for (int i = parent.ChildActivities.Count - 1; i >= 0; i--)
            {
                IActivity activity = parent.ChildActivities[i];

                if (!activity.IsFilteredOut)
                {
                    return activity;
                }
            }
            return null;
        }        

        /// <summary>
        /// Moves count rows starting at view index start so they sit after dest. Returns the number
        /// of rows actually moved, including the visible descendants of expanded parents. It
        /// returns 0 when start equals dest or dest is past the end. A dest of -1 with no
        /// parentHint moves the rows to the root list at index 0.
        /// </summary>
        internal int MoveRows(int start, int count, int dest, IActivityView parentHint, out int adjustedCount, out int adjustedDest)
        {
            adjustedCount = 0;
            adjustedDest = dest;

            // adjustedDest equals dest here, so this rejects a destination beyond the last view.
            if (start == dest || adjustedDest >= ActivityViews.Count)
            {
                return 0;
            }

            using (new DelayUpdates())
            {
                IActivityView destView = null;

                if (dest > -1)
                {
                    destView = ActivityViews[dest];
                }

                IActivityView destParent = null;
                int destIndex = -1;

                //if a valid parentHint is given use it
                if (parentHint != null)
                {
                    destParent = parentHint;
                    destIndex = destParent.Activity.ChildActivities.Count;
                }
                else if (destView != null)
                {
                    // Dropping onto an expanded parent makes the moved rows its first children.
                    // Any other target makes them siblings placed right after it.
                    if (destView.IsParent && destView.IsExpanded)
                    {
                        destParent = destView;
                        destIndex = 0;
                    }
                    else
                    {
                        destParent = destView.ParentView;
                        if (destParent != null)
                        {
                            destIndex = destParent.Activity.ChildActivities.IndexOf(destView.Activity) + 1;
                        }
                        else
                        {
                            destIndex = Model.Activities.IndexOf(destView.Activity) + 1;
                        }
                    }
                }

                List<IActivityView> movingActivities = new List<IActivityView>();

                // The first row's indent level is the reference. Only rows at that level or
                // shallower are moved explicitly. Deeper rows travel with their moved ancestor.
                int indentLevel = ActivityViews[start].IndentLevel;
                for (int i = 0; i < count; i++)
                {
                    IActivityView currView = ActivityViews[start + i];

                    if (currView.IndentLevel <= indentLevel)
                    {
                        movingActivities.Add(currView);
                        adjustedCount++;

                        if (currView.IsParent && currView.IsExpanded)
                        {
                            int visibleChildCount = this.GetVisibleChildCount(currView.Activity);
                            adjustedCount += visibleChildCount;

                            // A row shallower than the first row has its visible descendants
                            // skipped here, so they are not collected twice. They are already
                            // counted in adjustedCount.
                            if(currView.IndentLevel < indentLevel)
                            {
                                i += visibleChildCount;
                            }
                        }
                    }
                }                

                if (destParent != null)
                {
                    foreach (IActivityView movingActivity in movingActivities)
                    {
                        // Parenting is prepared only when the parent actually changes. Reordering
                        // among siblings leaves it alone.
                        if (movingActivity.ParentView != destParent)
                        {
                            Model.PrepareParenting(destParent.Activity, movingActivity.Activity);
                        }
                        // destIndex is fed back from each call, so the moved activities stay in
                        // their original relative order under the destination.
                        destIndex = ReparentActivity(movingActivity, destParent, destIndex);
                        movingActivity.ReparentView(destParent);
                    }
                }
                else
                {
                    foreach (IActivityView movingActivity in movingActivities)
                    {
                        destIndex = ReparentActivity(movingActivity, null, destIndex);
                        movingActivity.ReparentView(null);
                    }
                }
            }

            return adjustedCount;
        }

        /// <summary>
        /// Before a drag, the selection is widened to include the visible descendants of the
        /// dragged rows, up to the next row at or above their shallowest level. Extended mode is
        /// forced so that the added rows can be selected.
        /// </summary>
        internal void OnBeforeDragStart(int start, int count)
        {
            IGanttTable.SelectionMode = DataGridSelectionMode.Extended;

            int minIndentLevel = int.MaxValue;
            for (int i = 0; i < count; i++)
            {
                if (ActivityViews[start + i].IndentLevel < minIndentLevel)
                {
                    minIndentLevel = ActivityViews[start + i].IndentLevel;
                }
            }

            for (int i = start + count; i < ActivityViews.Count; i++)
            {
                IActivityView currView = ActivityViews[i];
                if (currView.IndentLevel <= minIndentLevel)
                {
                    break;
                }
                IGanttTable.SelectedItems.Add(currView);
            }
        }

        /// <summary>
        /// Gets the critical path activities for each object in the model
        /// </summary>
        /// <param name="timeBuffer">
        /// An amount of time to subtract from the latest finish time when evaluating 
        /// whether an activity is critical
        /// </param>
        /// <returns>all activities that have been determined to be critical</returns>
        public List<IActivity> GetCriticalPathActivities(TimeSpan timeBuffer)
        {
            if (Model != null)
            {
                return Model.GetCriticalActivities(timeBuffer);
            }
            return new List<IActivity>();
        }

        /// <summary>
        /// Applies resource leveling to the schedule using the priorities set on activities
        /// </summary>
        /// <param name="includeCompletingTasks">whether to special case tasks that are in-progress</param>
        /// <param name="start">the time to start resource leveling from</param>
        public void LevelResources(bool includeCompletingTasks, DateTime start)
        {
            if (Model != null)
                Model.LevelResources(includeCompletingTasks, start);
        }

        #region Drag提供者实现
        /// <summary>
        /// This counts descendants through expanded nodes only, which equals the rows shown under
        /// the activity. Example: an expanded parent with 2 children, one of them expanded with 3
        /// children, gives 5.
        /// </summary>
        private int GetVisibleChildCount(IActivity activity)
        {
            if (activity.ChildActivities.Count == 0 || !activity.IsExpanded)
            {
                return 0;
            }

            int sum = 0;
            foreach (IActivity child in activity.ChildActivities)
            {
                sum++;
                sum += GetVisibleChildCount(child);
            }

            return sum;
        }

        /// <summary>
        /// This collects rows at exactly indentLevel from index onward. It stops at the first
        /// shallower row, which ends the sibling run. Deeper rows are skipped.
        /// </summary>
        private List<int> GetActivitiesToBeMadeChildren(int index, int indentLevel)
        {
            List<int> toBeMadeChildren = new List<int>();
            for (int i = index; i < ActivityViews.Count; i++)
            {
                if (ActivityViews[i].IndentLevel < indentLevel)
                {
                    break;
                }
                else if (ActivityViews[i].IndentLevel == indentLevel)
                {
                    toBeMadeChildren.Add(i);
                }
            }
            return toBeMadeChildren;
        }

        /// <summary>
        /// This scans upward from index for a row at parentIndentLevel. It stops at a shallower row
        /// because that row would be outside the candidate's branch. Returns null if none is found.
        /// </summary>
        internal IActivityView GetParentableActivityView(int index, int parentIndentLevel)
        {
            for (int i = index; i >= 0; i--)
            {
                if (ActivityViews[i].IndentLevel == parentIndentLevel)
                {
                    return ActivityViews[i];
                }
                else if (ActivityViews[i].IndentLevel < parentIndentLevel)
                {
                    break;
                }
            }

            return null;
        }

        private int LookForViewWithIndentLevel(int indentLevel, int from, bool forward)
        {
            if (forward)
            {
                for (int i = from; i < ActivityViews.Count; i++)
                {
                    if (ActivityViews[i].IndentLevel == indentLevel)
                    {
                        return i;
                    }
                }
            }
            else
            {
                for (int i = from; i >= 0; i--)
                {
                    if (ActivityViews[i].IndentLevel == indentLevel)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        #endregion Drag提供者实现

        /// <summary>
        /// Adds a new activity to the end of the activityView list
        /// </summary>
        /// <param name="optionalArgument">a parameter allow the creator delegate to use specific information
        /// to create the new instance</param>
        /// <returns>a reference to the new task instance that was created</returns>
        public IActivity AddNewItem(Object optionalArgument)
        {
            return Model.CreateNewActivity(optionalArgument, true);
        }

        /// <summary>
        /// Adds a new activity to the end of the activityView list
        /// </summary>
        /// <param name="optionalArgument">a parameter allow the creator delegate to use specific information
        /// to create the new instance</param>
        /// <param name="addToList">
        /// If true, the newly added activity will be part of the Model.Activities collection.
        /// If false, the newly added activity can be added or removed from the Model.Activities by modifying
        /// its Parent and RemaningChildren Properties.
        /// </param>
        /// <returns>a reference to the new task instance that was created</returns>
        public IActivity AddNewItem(Object optionalArgument, bool addToList)
        {
            return Model.CreateNewActivity(optionalArgument, addToList);
        }

        /// <summary>
        /// Inserts an activity below the activity at the specified index
        /// </summary>
        /// <param name="optionalArgument">a parameter allow the creator delegate to use specific information
        /// to create the new instance</param>
        /// <param name="index">the index within the activityView collection</param>
        /// <returns>a reference to the new task instance that was created</returns>
        public IActivity InsertNewItemAsSiblingBelow(Object optionalArgument, int index)
        {
            return InsertNewItemAsSiblingBelow(optionalArgument, index, true);
        }

        /// <summary>
        /// Inserts an activity below the activity at the specified index
        /// </summary>
        /// <param name="optionalArgument">a parameter allow the creator delegate to use specific information
        /// to create the new instance</param>
        /// <param name="index">the index within the activityView collection</param>
        /// <param name="addToList">
        /// If true, the newly added activity will be part of the Model.Activities collection.
        /// If false, the newly added activity can be added or removed from the Model.Activities by modifying
        /// its Parent and RemaningChildren Properties.
        /// </param>
        /// <returns>a reference to the new task instance that was created</returns>
        public IActivity InsertNewItemAsSiblingBelow(Object optionalArgument, int index, bool addToList)
        {
            IActivity newItem = AddNewItem(optionalArgument, addToList);

            IActivityView view = null;
            bool expanded = true;
            if (index != -1)
            {
                view = ActivityViews[index];
                expanded = view.IsExpanded;
                view.IsExpanded = false;
            }
            // The new item is created as the last view and then moved below index. The target view
            // is collapsed for the move, so the new row becomes its sibling and not its first
            // child. Its expanded state is restored afterwards.
            IGanttTable.MoveRows(ActivityViews.Count - 1, 1, index);

            if (view != null)
            {
                view.IsExpanded = expanded;
            }

            return newItem;
        }

        /// <summary>
        /// Inserts an activity as a child at the bottom of the parent
        /// </summary>
        /// <param name="optionalArgument">a parameter allow the creator delegate to use specific information
        /// to create the new instance</param>
        /// <param name="destParent">the index within the activityView collection to add the task to</param>
        /// <returns>a reference to the new task instance that was created</returns>
        public IActivity InsertNewItemAsChildOf(Object optionalArgument, int destParent)
        {
            return InsertNewItemAsChildOf(optionalArgument, destParent, true);
        }

        /// <summary>
        /// Inserts an activity as a child at the bottom of the parent
        /// </summary>
        /// <param name="optionalArgument">a parameter allow the creator delegate to use specific information
        /// to create the new instance</param>
        /// <param name="destParent">the index within the activityView collection to add the task to</param>
        /// <param name="addToList">
        /// If true, the newly added activity will be part of the Model.Activities collection.
        /// If false, the newly added activity can be added or removed from the Model.Activities by modifying
        /// its Parent and RemaningChildren Properties.
        /// </param>
        /// <returns>a reference to the new task instance that was created</returns>
        public IActivity InsertNewItemAsChildOf(Object optionalArgument, int destParent, bool addToList)
        {
            IActivity newItem = AddNewItem(optionalArgument, addToList);

            // The new item is the last view, so it is reparented from there to the bottom of
            // destParent's children.
            IGanttTable.InsertRowsAsChild(ActivityViews.Count - 1, 1, destParent);

            return newItem;
        }

        /// <summary>
        /// Determines whether dependency stack need to be highlighted on mouseover operationss
        /// depending on the HighlightBehavior propery on GanttControl.
        /// </summary>
        /// <returns>True/False</returns>
        private bool IsDepStackHighlightOn()
        {
            return (HighlightBehavior & GanttHighlightBehavior.HighlightFullDependencyStackOnMouseOver) == GanttHighlightBehavior.HighlightFullDependencyStackOnMouseOver;
        }

        internal void OnActivityHighlighted(IActivity activity, bool highlighted)
        {
            if (IsDepStackHighlightOn())
            {
                // Both directions are walked, so the whole chain through the activity changes
                // highlight.
                this.HighlightDependentBarsRecursively(activity, true, highlighted);
                this.HighlightDependentBarsRecursively(activity, false, highlighted);
            }
        }

        internal void OnDependencyHighlighted(IActivityDependency dep, bool highlighted)
        {
            if (IsDepStackHighlightOn())
            {
                // Predecessors are walked from the target end and successors from the source end,
                // covering the chain on both sides of the line.
                this.HighlightDependentBarsRecursively(dep.ToActivity, true, highlighted);
                this.HighlightDependentBarsRecursively(dep.FromActivity, false, highlighted);
            }
        }

        /// <summary>
        /// Walks the dependency chain in one direction, through predecessors when pred is true and
        /// successors otherwise. It sets the highlight on every dependency view and activity view
        /// along the way. There is no visited set, so the walk depends on the dependency graph
        /// having no cycles.
        /// </summary>
        private void HighlightDependentBarsRecursively(IActivity activity, bool pred, bool highlighted)
        {
            IList<IActivityDependency> dependencyList = null;

            if (pred)
            {
                dependencyList = Model.Dependencies.GetPredecessors(activity);
            }
            else
            {
                dependencyList = Model.Dependencies.GetSuccessors(activity);
            }

            foreach (IActivityDependency dep in dependencyList)
            {
                IDependencyView depView = DependencyViews.ContainsKey(dep) ? DependencyViews[dep] : null;

                if (depView != null)
                {
                    depView.IsRelatedItemHighlighted = highlighted;
                }

                if (pred)
                {
                    IActivityView activityView = ActivityViews.Contains(dep.FromActivity) ? ActivityViews[dep.FromActivity] : null;
                    if (activityView != null)
                    {
                        activityView.IsRelatedItemHighlighted = highlighted;
                    }
                    this.HighlightDependentBarsRecursively(dep.FromActivity, true, highlighted);
                }
                else
                {
                    IActivityView activityView = ActivityViews.Contains(dep.ToActivity) ? ActivityViews[dep.ToActivity] : null;

                    if (activityView != null)
                    {
                        activityView.IsRelatedItemHighlighted = highlighted;
                    }
                    this.HighlightDependentBarsRecursively(dep.ToActivity, false, highlighted);
                }
            }
        }

        public Func<IActivity, DateTime, TimeSpan, string> DurationToDaysStringConverter { get; set; }

        /// <summary>
        /// Looked up lazily the first time and cached. It requires the chart to be loaded.
        /// </summary>
        public Control TaskItemsControlHost
        {
            get
            {
                if (_taskItemsControlHost == null)
                {
                    _taskItemsControlHost = GanttChart.TopContentControl.GetChild<GanttTaskItemsControl>(false);
                }
                return _taskItemsControlHost;
            }
        }

        protected override Visual GetMatchingChartRow(int index)
        {
            if (TaskItemsControlHost == null)
            {
                throw new Exception("GanttControl.TaskItemsControlHost is found to be null. This could happen if the GanttControl's template was customized in an unsupported way.");
            }

            // The panel holding the task bars is found through the parent of the first bar. The
            // index is expected to match a table row index.
            Panel taskBarParent = VisualTreeHelper.GetParent(TaskItemsControlHost.GetChild<GanttTaskItemBar>(false)) as Panel;

            if (taskBarParent == null)
            {
                throw new Exception("Could not find the StackPanel that contains the GanttTaskItemBars. This could happen if the GanttControl's template was customized in an unsupported way.");
            }

            return taskBarParent.Children[index];
        }

        protected override bool ShouldSyncChartToTableByRowPosition()
        {
            return true;
        }

        protected override void RefreshDisplayIndexOfChildren()
        {
            ActivityViews?.RefreshDisplayIndexOfChildren();
        }
    }
}

/*
 * Base for an item view inside a Gantt items control: the constructor binds the item to the
 * parent's time scale, unit width, view range, row height and work-time schedule. Changes to those
 * values, to the item's own StartTime and EndTime, and to the two correction-blocking flags all go
 * through PropertyChangedCallback to OnBoundPropertyChanged and then to the abstract OnUpdateUI.
 * Colors follow a separate path: a change to a default stroke, or to a subclass color property
 * wired to ItemSpecificColorsChanged, flips the private ColorsChanged flag, and its callback calls
 * the abstract UpdateColors. A CustomColorBinding is rebuilt against a data source and converter
 * parameter that the subclass supplies, then bound to a look property that the subclass also
 * chooses. The GanttBase and GanttChart ancestors are searched for from the parent on first read
 * and then cached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.GanttControls.HierarchicalModel;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Represents an item view in a ItemsControl
    /// </summary>
    public abstract class GanttChartViewItemBase : ContentControl
    {
        /// <summary>
        /// The items control passed to the constructor; it is the source of every binding set there
        /// and the starting point for both ancestor lookups.
        /// </summary>
        private GanttItemsControlBase _parent;
        /// <summary>
        /// Caches for the ancestors; each stays null until its property is read and an ancestor is
        /// found.
        /// </summary>
        private GanttBase _gbase;
        private GanttChart _gchart;

        #region Constructors

        /// <summary>
        /// The parent's StartTime and EndTime feed ViewStartTime and ViewEndTime, the visible
        /// range, and not this item's own StartTime and EndTime, which stay unbound here. RowHeight
        /// feeds the element's Height, so each row follows the parent's row height.
        /// </summary>
        public GanttChartViewItemBase(GanttItemsControlBase parent)
        {
            _parent = parent;
            var bn = new Binding("BaseTimeScaleType");
            bn.Source = parent;
            SetBinding(BaseTimeScaleTypeProperty, bn);

            bn = new Binding("BaseTimeUnitWidth");
            bn.Source = parent;
            SetBinding(BaseTimeUnitWidthProperty, bn);

            bn = new Binding("StartTime");
            bn.Source = parent;
            SetBinding(ViewStartTimeProperty, bn);

            bn = new Binding("EndTime");
            bn.Source = parent;
            SetBinding(ViewEndTimeProperty, bn);

            bn = new Binding("RowHeight");
            bn.Source = parent;
            SetBinding(HeightProperty, bn);

            bn = new Binding("WorkTimeSchedule");
            bn.Source = parent;
            SetBinding(WorkTimeScheduleProperty, bn);
        }

        #endregion Constructors


        #region Methods

        /// <summary>
        /// UpdateColorBinding calls all three: the property that receives the custom color binding,
        /// the object that binding reads from, and the converter parameter passed along with it.
        /// </summary>
        protected abstract DependencyProperty GetItemSpecificLookProperty();
        protected abstract object GetDataSourceForColorBinding();
        protected abstract object GetConverterParamForColorBinding();

        /// <summary>
        /// Re-targets the user's CustomColorBinding at this item's data, using the object returned
        /// by BindingUtils.CreateBindingCopy rather than the stored binding.
        /// </summary>
        protected void UpdateColorBinding()
        {
            object source = GetDataSourceForColorBinding();
            // Without a data source the method returns before UpdateColors, so the current colors
            // stay as they are.
            if (source == null)
                return;
            BindingBase bnBase = CustomColorBinding;
                        

            // With no custom binding, ClearValue removes any earlier binding or local value from
            // the look property, and UpdateColors still runs below.
            if (bnBase == null)
                this.ClearValue(GetItemSpecificLookProperty());
            else
            {
                BindingBase bBase2 = BindingUtils.CreateBindingCopy(bnBase, true);
                // Only a Binding or a MultiBinding gets the converter parameter and source; any
                // other BindingBase is bound exactly as it was returned.
                if (bBase2 is Binding)
                {
                    ((Binding)bBase2).ConverterParameter = GetConverterParamForColorBinding();
                    ((Binding)bBase2).Source = source;
                }
                else if (bBase2 is MultiBinding)
                {
                    ((MultiBinding)bBase2).ConverterParameter = GetConverterParamForColorBinding();
                    // Every child of the MultiBinding must be a Binding, because each one is cast
                    // to Binding before its Source is set; every child reads from the same source.
                    foreach (BindingBase bn0 in ((MultiBinding)bBase2).Bindings)
                    {
                        ((Binding)bn0).Source = source;
                    }
                }

                // This replaces whatever the look property held before, whether a value or an
                // earlier binding.
                SetBinding(GetItemSpecificLookProperty(), bBase2);                
            }
            // Both branches end here, so colors are recomputed after the look property has been
            // cleared or rebound.
            UpdateColors();
        }

        /// <summary>
        /// Removes the time scale, view range and schedule bindings. The BaseTimeUnitWidth and
        /// Height bindings from the constructor stay in place. GanttTaskItemsControl calls this on
        /// a container when the container is released.
        /// </summary>
        internal virtual void ClearBindings()
        {
            ClearValue(BaseTimeScaleTypeProperty);
            ClearValue(ViewStartTimeProperty);
            ClearValue(ViewEndTimeProperty);
            ClearValue(WorkTimeScheduleProperty);
        }
        #endregion
        #region Properties

        public BindingBase CustomColorBinding
        {
            get { return (BindingBase)GetValue(CustomColorBindingProperty); }
            set { SetValue(CustomColorBindingProperty, value); }
        }

        /// <summary>
        /// Holds a binding object as its value instead of being bound itself; each new value reruns
        /// UpdateColorBinding through CustomColorBindingChanged.
        /// </summary>
        public static readonly DependencyProperty CustomColorBindingProperty = DependencyProperty.Register(
            "CustomColorBinding", typeof(BindingBase), typeof(GanttChartViewItemBase),
            new PropertyMetadata(null, new PropertyChangedCallback(CustomColorBindingChanged)));

        private static void CustomColorBindingChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
        {
            var gci = (GanttChartViewItemBase)source;
            gci.UpdateColorBinding();            
        }

        public TimeScaleType BaseTimeScaleType
        {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            internal set { SetValue(BaseTimeScaleTypeProperty, value); }
        }

        public Brush TaskItemBarStroke
        {
            get { return (Brush)GetValue(TaskItemBarStrokeProperty); }
            set { SetValue(TaskItemBarStrokeProperty, value); }
        }

        public Brush SummaryItemBarStroke
        {
            get { return (Brush)GetValue(SummaryItemBarStrokeProperty); }
            set { SetValue(SummaryItemBarStrokeProperty, value); }
        }

        public Brush DependencyLineBarStroke
        {
            get { return (Brush)GetValue(DependencyLineBarStrokeProperty); }
            set { SetValue(DependencyLineBarStrokeProperty, value); }
        }

        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        public DateTime ViewStartTime
        {
            get { return (DateTime)GetValue(ViewStartTimeProperty); }
            set { SetValue(ViewStartTimeProperty, value); }
        }

        public DateTime ViewEndTime
        {
            get { return (DateTime)GetValue(ViewEndTimeProperty); }
            set { SetValue(ViewEndTimeProperty, value); }
        }

        public DateTime StartTime
        {
            get { return (DateTime)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        public DateTime EndTime
        {
            get { return (DateTime)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }

        public WorkTimeSchedule WorkTimeSchedule
        {
            get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
            set { SetValue(WorkTimeScheduleProperty, value); }
        }

        /// <summary>
        /// Defaults to Hours. Like the other layout properties, a change goes to
        /// OnBoundPropertyChanged and from there to OnUpdateUI.
        /// </summary>
        public static readonly DependencyProperty BaseTimeScaleTypeProperty = DependencyProperty.Register(
            "BaseTimeScaleType", typeof(TimeScaleType), typeof(GanttChartViewItemBase),
            new PropertyMetadata(TimeScaleType.Hours, new PropertyChangedCallback(PropertyChangedCallback)));

        /// <summary>
        /// The default strokes do not redraw directly: DefaultColorsChanged flips ColorsChanged,
        /// and the callback on that flag calls UpdateColors.
        /// </summary>
        public static readonly DependencyProperty TaskItemBarStrokeProperty = DependencyProperty.Register(
            "TaskItemBarStroke", typeof(Brush), typeof(GanttChartViewItemBase),
            new PropertyMetadata(null, new PropertyChangedCallback(DefaultColorsChanged)));

        public static readonly DependencyProperty SummaryItemBarStrokeProperty = DependencyProperty.Register(
            "SummaryItemBarStroke", typeof(Brush), typeof(GanttChartViewItemBase),
            new PropertyMetadata(null, new PropertyChangedCallback(DefaultColorsChanged)));

        public static readonly DependencyProperty DependencyLineBarStrokeProperty = DependencyProperty.Register(
            "DependencyLineBarStroke", typeof(Brush), typeof(GanttChartViewItemBase),
            new PropertyMetadata(null, new PropertyChangedCallback(DefaultColorsChanged)));

        /// <summary>
        /// Width of one base time unit, 25 by default until the constructor's binding to the parent
        /// supplies a value.
        /// </summary>
        public static readonly DependencyProperty BaseTimeUnitWidthProperty = DependencyProperty.Register(
            "BaseTimeUnitWidth", typeof(double), typeof(GanttChartViewItemBase),
            new PropertyMetadata((double)25.0, new PropertyChangedCallback(PropertyChangedCallback)));

        /// <summary>
        /// DateTime.UtcNow is read once, when the static field is initialized, so every instance
        /// without a value of its own shares that same default moment; the same holds for the three
        /// time properties that follow.
        /// </summary>
        public static readonly DependencyProperty ViewStartTimeProperty = DependencyProperty.Register(
            "ViewStartTime", typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty ViewEndTimeProperty = DependencyProperty.Register(
            "ViewEndTime", typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty StartTimeProperty = DependencyProperty.Register(
            "StartTime", typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty EndTimeProperty = DependencyProperty.Register(
            "EndTime", typeof(DateTime), typeof(GanttChartViewItemBase), new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(PropertyChangedCallback)));

        public static readonly DependencyProperty WorkTimeScheduleProperty = DependencyProperty.Register(
            "WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(GanttChartViewItemBase), new PropertyMetadata(null, new PropertyChangedCallback(PropertyChangedCallback)));

        /// <summary>
        /// The value itself carries no meaning and only toggles. It starts as true, so the first
        /// color change sets it to false and the second sets it back to true; each flip is a real
        /// change and calls UpdateColors.
        /// </summary>
        protected bool ColorsChanged
        {
            get { return (bool)GetValue(ColorsChangedProperty); }
            set { SetValue(ColorsChangedProperty, value); }
        }

        /// <summary>
        /// The three resolved brushes have no change callback, so writing one of them triggers
        /// nothing in this class.
        /// </summary>
        public Brush ResolvedBarStroke
        {
            get { return (Brush)GetValue(ResolvedBarStrokeProperty); }
            set { SetValue(ResolvedBarStrokeProperty, value); }
        }

        public Brush ResolvedSummaryItemBarStroke
        {
            get { return (Brush)GetValue(ResolvedSummaryItemBarStrokeProperty); }
            set { SetValue(ResolvedSummaryItemBarStrokeProperty, value); }
        }

        public Brush ResolvedDependencyLineStroke
        {
            get { return (Brush)GetValue(ResolvedDependencyLineStrokeProperty); }
            set { SetValue(ResolvedDependencyLineStrokeProperty, value); }
        }

        /// <summary>
        /// The field is private, so subclasses can reach the flag only through the protected
        /// ColorsChanged wrapper.
        /// </summary>
        private static readonly DependencyProperty ColorsChangedProperty = DependencyProperty.Register(
            "ColorsChanged", typeof(bool), typeof(GanttChartViewItemBase),
            new PropertyMetadata(true, new PropertyChangedCallback(ColorsChangedChanged)));

        public static readonly DependencyProperty ResolvedBarStrokeProperty = DependencyProperty.Register(
            "ResolvedBarStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ResolvedSummaryItemBarStrokeProperty = DependencyProperty.Register(
            "ResolvedSummaryItemBarStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null));

        public static readonly DependencyProperty ResolvedDependencyLineStrokeProperty = DependencyProperty.Register(
            "ResolvedDependencyLineStroke", typeof(Brush), typeof(GanttChartViewItemBase), new PropertyMetadata(null));

        /// <summary>
        /// This class reads neither flag; a change only triggers OnBoundPropertyChanged, like the
        /// layout properties do.
        /// </summary>
        public bool IsStartTimeBlockedForCorrection
        {
            get { return (bool)GetValue(IsStartTimeBlockedForCorrectionProperty); }
            set { SetValue(IsStartTimeBlockedForCorrectionProperty, value); }
        }
        public bool IsEndTimeBlockedForCorrection
        {
            get { return (bool)GetValue(IsEndTimeBlockedForCorrectionProperty); }
            set { SetValue(IsEndTimeBlockedForCorrectionProperty, value); }
        }

        public static readonly DependencyProperty IsStartTimeBlockedForCorrectionProperty =
            DependencyProperty.Register("IsStartTimeBlockedForCorrection", typeof(bool), typeof(GanttChartViewItemBase),
            new PropertyMetadata(false, PropertyChangedCallback));

        public static readonly DependencyProperty IsEndTimeBlockedForCorrectionProperty =
            DependencyProperty.Register("IsEndTimeBlockedForCorrection", typeof(bool), typeof(GanttChartViewItemBase),
            new PropertyMetadata(false, PropertyChangedCallback));

        #endregion Properties

        /// <summary>
        /// One shared callback for every layout-related property; it hands the change to the
        /// instance's virtual handler, where e.Property tells which property changed.
        /// </summary>
        internal static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var itemBase = d as GanttChartViewItemBase;
            itemBase.OnBoundPropertyChanged(e);
        }

        /// <summary>
        /// By default any bound change redraws everything; an override that does not call this base
        /// method must call OnUpdateUI itself, or the item will not redraw.
        /// </summary>
        protected virtual void OnBoundPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            OnUpdateUI();
        }

        /// <summary>
        /// Subclasses can register this as the change callback of their own color properties; like
        /// DefaultColorsChanged, it flips ColorsChanged to force UpdateColors.
        /// </summary>
        protected static void ItemSpecificColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GanttChartViewItemBase).ColorsChanged = !(d as GanttChartViewItemBase).ColorsChanged;
        }

        internal static void DefaultColorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GanttChartViewItemBase).ColorsChanged = !(d as GanttChartViewItemBase).ColorsChanged;
        }

        /// <summary>
        /// Because it fires on every flip, each default or item-specific color change leads to
        /// exactly one UpdateColors call.
        /// </summary>
        private static void ColorsChangedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GanttChartViewItemBase).UpdateColors();
        }


        /// <summary>
        /// Called after each ColorsChanged flip and at the end of UpdateColorBinding, unless that
        /// method returned early because the data source was null.
        /// </summary>
        protected abstract void UpdateColors();


        /// <summary>
        /// The search starts at the parent, not at this item. A null result is not cached, so the
        /// search runs again on the next read until a GanttBase is found.
        /// </summary>
        protected GanttBase GanttBase
        {
            get
            {
                if (_gbase == null)
                {
                    _gbase = _parent.FindAncestor<GanttBase>();
                }
                return _gbase;
            }
        }

        /// <summary>
        /// Uses the same lazy, parent-based lookup as GanttBase; once a chart has been found, later
        /// reads return the cached instance without searching.
        /// </summary>
        public GanttChart GanttChart
        {
            get
            {
                if (_gchart == null)
                {
                    _gchart = _parent.FindAncestor<GanttChart>();
                }
                return _gchart;
            }
        }

        /// <summary>
        /// Reached from OnBoundPropertyChanged after every layout-related property change,
        /// including the bindings set in the constructor.
        /// </summary>
        public abstract void OnUpdateUI();
    }
}

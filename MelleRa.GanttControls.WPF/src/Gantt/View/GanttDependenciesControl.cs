/*
 * Shows a Gantt chart's dependency lines as an ItemsControl that wraps each item in a
 * GanttDependencyLine. Each container it creates or clears is reported to the GanttBase ancestor.
 * Two boolean properties decide whether the control is visible; the rule is applied again when
 * either changes and after the template is applied. A context menu with a single Delete entry
 * hands the current line's data source to an overridable removal hook that does nothing here.
 */
using System;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class GanttDependenciesControl : GanttItemsControlBase
    {
        public GanttDependenciesControl()
        {
            this.DefaultStyleKey = typeof(GanttDependenciesControl);
            // Built once in the constructor, so all lines of this control share one menu and its
            // single Click handler.
            DepLineContextMenu = CreateDepLineContextMenu();
        }

        public static readonly DependencyProperty UseChartVirtualizationProperty =
        DependencyProperty.Register("UseChartVirtualization", typeof(bool), typeof(GanttDependenciesControl),
        new PropertyMetadata(false, VirtualizationSettingChanged));

        public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty =
        DependencyProperty.Register("ToggleVisibilityForVirtualizationSetting", typeof(bool), typeof(GanttDependenciesControl),
        new PropertyMetadata(false, VirtualizationSettingChanged));

        public static readonly DependencyProperty DependencyLineBarStrokeProperty =
            DependencyProperty.Register("DependencyLineBarStroke", typeof(Brush), typeof(GanttDependenciesControl), new PropertyMetadata(null));


        public Brush DependencyLineBarStroke
        {
            get { return (Brush)GetValue(DependencyLineBarStrokeProperty); }
            set { SetValue(DependencyLineBarStrokeProperty, value); }
        }
        
        public bool UseChartVirtualization
        {
            get { return (bool)GetValue(UseChartVirtualizationProperty); }
            set { SetValue(UseChartVirtualizationProperty, value); }
        }

        static void VirtualizationSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GanttDependenciesControl).UpdateVisibility();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Applied here as well, so the visibility rule holds when both properties keep their
            // defaults and no change callback has fired.
            UpdateVisibility();
        }

        /// <summary>
        /// With the toggle off, the control is visible only while virtualization is on; with it on,
        /// the rule inverts. Both defaults (false) give Collapsed, while Toggle true with
        /// UseChartVirtualization false gives Visible.
        /// </summary>
        void UpdateVisibility()
        {
            if(ToggleVisibilityForVirtualizationSetting == false)
            {
                Visibility = UseChartVirtualization == false ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                Visibility = UseChartVirtualization == true ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool ToggleVisibilityForVirtualizationSetting
        {
            get { return (bool)GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
            set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
        }

        private GanttBase _gc = null;
        private GanttBase GC
        {
            get
            {
                if (_gc == null)
                {
                    _gc = Utils.Extensions.FindAncestor<GanttBase>(this);
                }
                return _gc;
            }
        }

        internal ContextMenu DepLineContextMenu { get; set; }
        private ContextMenu CreateDepLineContextMenu()
        {
            ContextMenu cm = new ContextMenu();

            MenuItem delItem = new MenuItem()
            {
                Header = "Delete"
            };

            cm.Items.Add(delItem);

            delItem.Click += delItem_Click;

            return cm;
        }

        private GanttDependencyLine _curCMLine;
        /// <summary>
        /// Reads the line's DataContext as IDependencyView and passes its DataSource to the removal
        /// hook. The field is cleared afterwards, so a later click does nothing until a line is set
        /// again.
        /// </summary>
        private void delItem_Click(object sender, RoutedEventArgs e)
        {
            if (_curCMLine != null)
            {
                IDependencyView v = _curCMLine.DataContext as IDependencyView;

                OnRemoveDependencyLine(v.DataSource);
            }

            _curCMLine = null;
        }


        /// <summary>
        /// Empty here; subclasses override it to remove the dependency behind the line.
        /// </summary>
        protected virtual void OnRemoveDependencyLine(object depLineSource)
        {

        }

        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            // Each new container gets this control as its owner, and GanttBase is told about it
            // before use. This pairs with the removal notice in ClearContainerForItemOverride.
            GanttDependencyLine m = new GanttDependencyLine(this);
            GC.OnDependencyLineAdded(new DependencyLineEventArgs(m));
            return m;
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            GC.OnDependencyLineRemoved(new DependencyLineEventArgs((GanttDependencyLine)element));
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that already are GanttDependencyLine act as their own containers, so no new
            // line is built for them.
            if (item is GanttDependencyLine)
            {
                return true;
            }
            return false;
        }
    }
}

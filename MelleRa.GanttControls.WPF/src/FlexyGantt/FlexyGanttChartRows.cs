/*
 * Presents a FlexyGantt's rows as an items control whose item containers are TasksListControl
 * instances. Once the template is applied, it takes its task templates and parent time bindings
 * from the nearest FlexyGantt ancestor. When a container is created or cleared, the control
 * reports it to the nearest GanttChart ancestor as a loading or unloading row event. Its
 * Visibility is recomputed after each template application and whenever either of two boolean
 * settings changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;

namespace MelleRa.Windows.Controls.FlexyGantt
{
  public class FlexyGanttChartRows : GanttChartRows
  {
    public FlexyGanttChartRows()
    {
      DefaultStyleKey = typeof (FlexyGanttChartRows);
    }

    /// <summary>
    /// The GC and GanttChart lookups walk up the visual tree, so this control must already sit
    /// under a FlexyGantt when the template is applied.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
      // Both templates are bound to the FlexyGantt's properties of the same name, so later changes
      // there reach this control. The two parent time bindings below are copied only once and do
      // not follow later changes.
      Binding b = new Binding("TaskItemTemplate");
      b.Source = GC;
      SetBinding(FlexyGanttChartRows.TaskItemTemplateProperty, b);

      ParentTaskStartTimeBinding = GC.ParentTaskStartTimeBinding;
      ParentTaskEndTimeBinding = GC.ParentTaskEndTimeBinding;

      b = new Binding("ParentTaskItemTemplate");
      b.Source = GC;
      SetBinding(FlexyGanttChartRows.ParentTaskItemTemplateProperty, b);
      UpdateVisibility();
    }

    /// <summary>
    /// With the defaults (toggle true, virtualization false) the rows are Visible. Setting the
    /// toggle to false inverts the outcome, so toggle false with virtualization true also gives
    /// Visible.
    /// </summary>
    void UpdateVisibility()
    {
      if (ToggleVisibilityForVirtualizationSetting)
      {
        // when true , use collasped for virtualization
        if (UseChartVirtualization)
          Visibility = Visibility.Collapsed;
        else
          Visibility = Visibility.Visible;
      }
      else
      {
        // when false use visible for virtualization
        if (UseChartVirtualization)
          Visibility = Visibility.Visible;
        else
          Visibility = Visibility.Collapsed;
      }
    }

    public static readonly DependencyProperty ToggleVisibilityForVirtualizationSettingProperty =
        DependencyProperty.Register("ToggleVisibilityForVirtualizationSetting", 
        typeof(bool), typeof(FlexyGanttChartRows), 
            new PropertyMetadata(true, VirtualizationSettingChanged));

    public static readonly DependencyProperty UseChartVirtualizationProperty =
        DependencyProperty.Register("UseChartVirtualization", 
        typeof(bool), typeof(FlexyGanttChartRows),
            new PropertyMetadata(false, VirtualizationSettingChanged));

    /// <summary>
    /// Both settings share this callback, so a change to either one recomputes Visibility from the
    /// current pair.
    /// </summary>
    static void VirtualizationSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var rows = d as FlexyGanttChartRows;
      rows.UpdateVisibility();
    }

    public bool ToggleVisibilityForVirtualizationSetting
    {
      get { return (bool)GetValue(ToggleVisibilityForVirtualizationSettingProperty); }
      set { SetValue(ToggleVisibilityForVirtualizationSettingProperty, value); }
    }

    public bool UseChartVirtualization
    {
      get { return (bool)GetValue(UseChartVirtualizationProperty); }
      set { SetValue(UseChartVirtualizationProperty, value); }
    }

    /// <summary>
    /// These read-only properties forward to the FlexyGantt on every read rather than keeping their
    /// own copy.
    /// </summary>
    public Binding TaskListBinding
    {
      get { return GC.TaskListBinding; }
    }

    public Binding ParentTaskListBinding
    {
      get { return GC.ParentTaskListBinding; }
    }

    public Binding TaskStartTimeBinding
    {
      get { return GC.TaskStartTimeBinding; }
    }

    public Binding TaskEndTimeBinding
    {
      get { return GC.TaskEndTimeBinding; }
    }

    public static readonly DependencyProperty TaskItemTemplateProperty =
      DependencyProperty.Register("TaskItemTemplate",
        typeof(DataTemplate), typeof(FlexyGanttChartRows),
        new PropertyMetadata(null));

    public DataTemplate TaskItemTemplate
    {
      get { return (DataTemplate)GetValue(TaskItemTemplateProperty); }
      set { SetValue(TaskItemTemplateProperty, value); }
    }

    public Binding ParentTaskStartTimeBinding { get; set; }

    public Binding ParentTaskEndTimeBinding { get; set; }

    public static readonly DependencyProperty ParentTaskItemTemplateProperty =
      DependencyProperty.Register("ParentTaskItemTemplate", typeof(DataTemplate),
      typeof(FlexyGanttChartRows), new PropertyMetadata(null));

    public DataTemplate ParentTaskItemTemplate
    {
      get { return (DataTemplate)GetValue(ParentTaskItemTemplateProperty); }
      set { SetValue(ParentTaskItemTemplateProperty, value); }
    }

    /// <summary>
    /// The ancestor is found lazily and cached after the first successful lookup. While no
    /// FlexyGantt ancestor exists the field stays null, and the search repeats on the next access.
    /// </summary>
    private FlexyGantt _gc;
    public FlexyGantt GC
    {
      get
      {
        if (_gc == null)
          _gc = Extensions.FindAncestor<FlexyGantt>(this);
        return _gc;
      }
    }

    /// <summary>
    /// This is looked up independently of GC, by the type GanttChart, with the same lazy caching.
    /// </summary>
    private GanttChart _gchart;
    protected internal GanttChart GanttChart
    {
      get
      {
        if (_gchart == null)
          _gchart = Extensions.FindAncestor<GanttChart>(this);
        return _gchart;
      }
    }

    /// <summary>
    /// Each generated container is given this control as its owner and is announced through
    /// OnLoadingRow before the items control uses it.
    /// </summary>
    protected override DependencyObject GetContainerForItemOverride()
    {
      TasksListControl ctrl = new TasksListControl(this);
      GanttChart.OnLoadingRow(new GanttChartRowEventArgs(ctrl));
      return ctrl;
    }

    /// <summary>
    /// The base clears the container first, then the row is announced as unloading, and only after
    /// that is CleanUp called on it.
    /// </summary>
    protected override void ClearContainerForItemOverride(DependencyObject element, object item)
    {
      base.ClearContainerForItemOverride(element, item);
      TasksListControl ctrl = (TasksListControl)element;
      GanttChart.OnUnloadingRow(new GanttChartRowEventArgs(ctrl));
      ctrl.CleanUp();
    }

    /// <summary>
    /// Prepare runs only after the base has attached the item to the container.
    /// </summary>
    protected override void PrepareContainerForItemOverride(
      DependencyObject element, object item)
    {
      base.PrepareContainerForItemOverride(element, item);
      TasksListControl ctrl = (TasksListControl)element;
      ctrl.Prepare();
    }

    /// <summary>
    /// Items that are already TasksListControl instances serve as their own containers and never go
    /// through GetContainerForItemOverride.
    /// </summary>
    protected override bool IsItemItsOwnContainerOverride(object item)
    {
      if (item is TasksListControl)
        return true;
      else
        return false;
    }
  }
}

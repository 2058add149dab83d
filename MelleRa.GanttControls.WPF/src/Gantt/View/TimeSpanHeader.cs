/*
 * A concrete timescale header row that supplies its WorkTimeSchedule to the base rendering. It
 * takes its height from HeaderInfo.HeaderHeight and, once loaded, its background and item template
 * from the chart and the DataContext. Each rebuild first clears the matching range in HeaderInfo's
 * time-unit cache, runs the base computation and then stores any units produced. Changes to
 * WorkTimeSchedule or TextFormat call UpdateTimeUnits directly rather than through the delayed
 * path.
 */
using System.Windows;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Media;
using MelleRa.GanttControls.HierarchicalModel;

namespace MelleRa.Windows.Controls.Gantt.View
{
  public class TimeSpanHeader : ScaleRendererBase
  {
    #region Dependency Properties

    public static readonly DependencyProperty WorkTimeScheduleProperty =
        DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(TimeSpanHeader),
        new PropertyMetadata(null, new PropertyChangedCallback(WorkTimeScheduleChangedCallback)));

    public static readonly DependencyProperty HeaderBackgroundProperty =
    DependencyProperty.Register("HeaderBackground", typeof(Brush), typeof(TimeSpanHeader),
    new PropertyMetadata(null));

    public static readonly DependencyProperty TextFormatProperty =
   DependencyProperty.Register("TextFormat", typeof(string), typeof(TimeSpanHeader),
   new PropertyMetadata(string.Empty, new PropertyChangedCallback(TextFormatChangedCallback)));
    #endregion


    public TimeSpanHeader()
    {
      this.DefaultStyleKey = typeof(TimeSpanHeader);
      // Binds to the control's own HeaderInfo, so the height follows whichever header definition
      // is assigned.
      var b = new Binding("HeaderInfo.HeaderHeight");
      b.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
      this.SetBinding(FrameworkElement.HeightProperty, b);

      this.Loaded += TimeSpanHeader_Loaded;
    }

    protected override WorkTimeSchedule GetWorkTimeSchedule()
    {
      return WorkTimeSchedule;
    }

    public WorkTimeSchedule WorkTimeSchedule
    {
      get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
      set { SetValue(WorkTimeScheduleProperty, value); }
    }

    private static void WorkTimeScheduleChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      ((TimeSpanHeader)sender).UpdateTimeUnits();
    }

    /// <summary>
    /// If a rebuild produces no units, the range's cache entry stays cleared.
    /// </summary>
    public override void UpdateTimeUnits()
    {
      if (HeaderInfo != null)
      {
        HeaderInfo.TimeUnitsCache.ClearTimeUnitsCacheForRange(this.ViewStartTime, this.ViewEndTime);
      }
      base.UpdateTimeUnits();

      if (HeaderInfo != null && this.TimeUnits != null && this.TimeUnits.Count > 0)
      {
        HeaderInfo.TimeUnitsCache.SetTimeUnitsCacheForRange(this.ViewStartTime, this.ViewEndTime, this.TimeUnits);
      }
    }

    private void TimeSpanHeader_Loaded(object sender, RoutedEventArgs e)
    {
      SetupTemplates();
    }

    private void SetupTemplates()
    {
      // Resolved through GC, so it only yields a value once an ancestor GanttBase exists.
      var binding = new Binding("GC.GanttChartHeaderBackground");
      binding.RelativeSource = new RelativeSource(RelativeSourceMode.Self);
      this.SetBinding(TimeSpanHeader.HeaderBackgroundProperty, binding);

      // The template is taken only when the DataContext is a header definition that has one.
      // Otherwise the styled default stays.
      var headerInfo = this.DataContext as TimeScaleHeaderDefinition;
      if (headerInfo != null && headerInfo.TimeUnitTemplate != null)
      {
        this.ItemTemplate = headerInfo.TimeUnitTemplate;
      }
    }

    public Brush HeaderBackground
    {
      get { return (Brush)GetValue(HeaderBackgroundProperty); }
      set { SetValue(HeaderBackgroundProperty, value); }
    }

    public string TextFormat
    {
      get { return (string)GetValue(TextFormatProperty); }
      set { SetValue(TextFormatProperty, value); }
    }

    /// <summary>
    /// Rebuilds at once. The base text formatting reads HeaderInfo.TextFormat, not this property.
    /// </summary>
    private static void TextFormatChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ScaleRendererBase)d).UpdateTimeUnits();
    }
  }
}

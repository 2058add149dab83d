/*
 * Builds the row of time units shown in one timescale header of a Gantt chart, one unit per
 * minute, hour, day, week, month, year or custom interval. Changes to the view range, the base
 * unit width, the base scale type or HeaderInfo go through DelayUpdateUtil, and the rebuild later
 * arrives through the IUIUpdateable members. UpdateTimeUnits walks the range for the header's
 * scale type and passes each unit to AddTimeUnit. AddTimeUnit sets the unit's text, converts its
 * length to pixels, carries rounding residue from one unit to the next and stops once the units
 * fill GanttChart.ViewWidth. Subclasses supply the work-time schedule.
 */
using System;
using System.Linq;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.GanttControls.HierarchicalModel;
using System.Windows.Controls;

namespace MelleRa.Windows.Controls.Gantt.View
{
  /// <summary>
  /// Holds the computed units in TimeUnits. GC must resolve to an ancestor GanttBase before a
  /// rebuild, because the width limits are read from it.
  /// </summary>
  public abstract class ScaleRendererBase : ItemsControl, IUIUpdateable
  {
    /// <summary>
    /// Cache for GC. It is filled on the first lookup that finds an ancestor, so a failed lookup is
    /// tried again on the next access.
    /// </summary>
    private GanttBase _gc;

    #region Dependency Properties

    public static readonly DependencyProperty HeaderInfoProperty =
       DependencyProperty.Register("HeaderInfo", typeof(TimeScaleHeaderDefinition), typeof(ScaleRendererBase),
       new PropertyMetadata(null, new PropertyChangedCallback(HeaderInfoChanged)));

    public static readonly DependencyProperty BaseTimeUnitWidthProperty =
      DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(ScaleRendererBase),
      new PropertyMetadata(25d, new PropertyChangedCallback(TimeRangeChangedCallback)));

    public static readonly DependencyProperty BaseTimeScaleTypeProperty =
      DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType), typeof(ScaleRendererBase),
      new PropertyMetadata(TimeScaleType.Days, new PropertyChangedCallback(TimeRangeChangedCallback)));

    /// <summary>
    /// The default is the time of registration and is shared with ViewEndTime, so until one of them
    /// is set UpdateTimeUnits produces no units.
    /// </summary>
    public static readonly DependencyProperty ViewStartTimeProperty =
      DependencyProperty.Register("ViewStartTime", typeof(DateTime), typeof(ScaleRendererBase),
      new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(TimeRangeChangedCallback)));

    public static readonly DependencyProperty ViewEndTimeProperty =
      DependencyProperty.Register("ViewEndTime", typeof(DateTime), typeof(ScaleRendererBase),
      new PropertyMetadata(DateTime.UtcNow, new PropertyChangedCallback(TimeRangeChangedCallback)));

    /// <summary>
    /// Has no change callback: assigning a new collection here does not start a rebuild.
    /// </summary>
    public static readonly DependencyProperty TimeUnitsProperty =
      DependencyProperty.Register("TimeUnits", typeof(TimeUnits), typeof(ScaleRendererBase),
      new PropertyMetadata(null));

    #endregion

    public ScaleRendererBase()
    {
      TimeUnits = new TimeUnits();
    }

    #region Properties

    /// <summary>
    /// Walks up the visual tree once and keeps the result. Returns null while the control is not
    /// yet under a GanttBase.
    /// </summary>
    public GanttBase GC
    {
      get
      {
        if (_gc == null)
        {
          _gc = this.FindAncestor<GanttBase>();
        }
        return _gc;
      }
    }

    public TimeScaleHeaderDefinition HeaderInfo
    {
      get { return (TimeScaleHeaderDefinition)GetValue(HeaderInfoProperty); }
      set { SetValue(HeaderInfoProperty, value); }
    }

    public double BaseTimeUnitWidth
    {
      get { return (double)GetValue(BaseTimeUnitWidthProperty); }
      set { SetValue(BaseTimeUnitWidthProperty, value); }
    }

    public TimeScaleType BaseTimeScaleType
    {
      get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
      set { SetValue(BaseTimeScaleTypeProperty, value); }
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

    #endregion


    #region Dependency Callbacks

    /// <summary>
    /// The subclass hook runs before the rebuild is requested, so anything it changes is in place
    /// when the units are recomputed.
    /// </summary>
    private static void HeaderInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ScaleRendererBase)d).OnHeaderInfoChanged();
      ((ScaleRendererBase)d).OnUpdatedScaleTimes();
    }

    protected virtual void OnHeaderInfoChanged()
    {
    }

    private static void TimeRangeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((ScaleRendererBase)d).OnUpdatedScaleTimes();
    }
    #endregion

    #region TimeUnits updates

    public TimeUnits TimeUnits
    {
      get { return (TimeUnits)GetValue(TimeUnitsProperty); }
      set { SetValue(TimeUnitsProperty, value); }
    }

    /// <summary>
    /// Called whenever time units change.
    /// </summary>
    protected virtual void OnUpdatedScaleTimes()
    {
      // Does not rebuild here. The renderer is handed to DelayUpdateUtil with no tag, and the
      // rebuild happens in TotalUpdate.
      DelayUpdateUtil.TryDelayedUpdate(this, null);
    }

    /// <summary>
    /// The tag is ignored: a partial update always does a full rebuild.
    /// </summary>
    void IUIUpdateable.PartialUpdate(object tag)
    {
      ((IUIUpdateable)this).TotalUpdate();
    }

    void IUIUpdateable.TotalUpdate()
    {
      // UpdateTimeUnits dereferences GC, so it is skipped until the renderer sits under a
      // GanttBase.
      if (GC != null)
      {
        UpdateTimeUnits();
      }
    }

    /// <summary>
    /// Gets whether displayText needs to be created for each TimeUnit. 
    /// (TimeSpan ScaleRenderers need not provide display text.)
    /// </summary>
    protected virtual bool RequireTimeUnitText
    {
      get { return true; }
    }

    #endregion

    #region Time Utilities for Subclasses

    /// <summary>
    /// Drops minutes and seconds, and the result is marked UTC whatever the Kind of src.
    /// </summary>
    protected DateTime FloorToHour(DateTime src)
    {
      return new DateTime(src.Year, src.Month, src.Day, src.Hour, 0, 0, DateTimeKind.Utc);
    }

    protected DateTime FloorToMinute(DateTime src)
    {
      return new DateTime(src.Year, src.Month, src.Day, src.Hour, src.Minute, 0, DateTimeKind.Utc);
    }

    #endregion

    /// <summary>
    /// Produces a fresh TimeUnits collection for the range between ViewStartTime and ViewEndTime.
    /// Each branch resets residue and cumWidth, then calls AddTimeUnit until the range ends or
    /// AddTimeUnit returns false.
    /// </summary>
    public virtual void UpdateTimeUnits()
    {
      if (this.TimeUnits != null)
      {
        // The old collection is emptied in place. The new units are gathered separately and
        // assigned at the end.
        this.TimeUnits.Clear();
      }

      // An empty or inverted range, or a missing HeaderInfo, leaves the cleared collection as it
      // is.
      if (this.ViewEndTime <= this.ViewStartTime || this.HeaderInfo == null) { return; }

      TimeSpan totalSpan = TimeSpan.Zero;
      TimeUnits tmpTimeUnits = new TimeUnits();
      double cumWidth = 0;
      double residue = 0;

      switch (this.HeaderInfo.Type)
      {
        // Interval boundaries come from the header's ProvideTimeUnits handler. An empty list falls
        // back to a single boundary at ViewEndTime.
        case TimeScaleType.Custom:
          totalSpan = this.ViewEndTime - this.ViewStartTime;

          if (this.HeaderInfo.CustomTimeScaleTypeHint == null)
          {
            throw new Exception("CustomTimeScaleTypeHint is not set in a TimeScaleHeaderDefinition of type TimeScaleType.Custom.");
          }
          TimeScaleType customType = this.HeaderInfo.CustomTimeScaleTypeHint.EquivalentType;

          this.Visibility = Visibility.Visible;
          residue = 0;
          cumWidth = 0;
          DateTime customPrevTime = this.ViewStartTime;
          ProvideCustomTimeIntervalsEventArgs customTimeIntervalsEvent = new ProvideCustomTimeIntervalsEventArgs(this.ViewStartTime, this.ViewEndTime);
          this.HeaderInfo.OnProvideTimeUnits(customTimeIntervalsEvent);
          // if the event handler has provided any intervals, add them, in order, to the TimeUnits collection
          if (customTimeIntervalsEvent.TimeIntervals.Count == 0)
          {
            // event handler has NOT provided intervals, default to just one unit.
            customTimeIntervalsEvent.TimeIntervals.Add(ViewEndTime);
          }
          // ViewStartTime is put first, so entry i starts unit i. For example, the default list
          // [start, end] gives the units start→end and end→end, the second with zero width.
          customTimeIntervalsEvent.TimeIntervals.Insert(0, customPrevTime);
          for (var interval = 0; interval < customTimeIntervalsEvent.TimeIntervals.Count; interval++)
          {
            var time = customTimeIntervalsEvent.TimeIntervals[interval];
            // Below Hours in the enum order, boundaries are floored to the minute and the width is
            // measured in minutes.
            DateTime startTime = customType >= TimeScaleType.Hours ? time : FloorToMinute(time);
            // The last boundary runs to ViewEndTime.
            var endTime = interval < customTimeIntervalsEvent.TimeIntervals.Count - 1 ? customTimeIntervalsEvent.TimeIntervals[interval + 1] : this.ViewEndTime;
            var unitSpan = (customType >= TimeScaleType.Hours ? endTime : FloorToMinute(endTime)) - startTime;
            if (unitSpan < TimeSpan.Zero)
            {
              throw new Exception("Custom time interval entries are out of order.");
            }
            // From here on the type is at most Hours, so every later unit is measured and typed in
            // hours.
            if (customType > TimeScaleType.Hours)
            {
              customType = TimeScaleType.Hours;
            }
            // For example, a 90-minute interval gives 1.5 when measured in hours and 90 when
            // measured in minutes.
            double unitWidth = customType >= TimeScaleType.Hours ? unitSpan.TotalHours : unitSpan.TotalMinutes;
            bool added = AddTimeUnit(startTime, unitWidth, customType, tmpTimeUnits, customType,
                              startTime.Day.ToString(),
                              startTime.ToString("d") + " " + startTime.ToString("htt"),
                              ref residue, ref cumWidth);
            var lastAdded = tmpTimeUnits.Last();
            // Reads the hint, not the clamped customType, so coarser-than-day hints mark every
            // added unit as working time.
            if (this.HeaderInfo.CustomTimeScaleTypeHint.EquivalentType > TimeScaleType.Days)
            {
              lastAdded.IsWorkingTime = true;
            }
            if (!added)
            {
              break;
            }
          }
          break;

        case TimeScaleType.Minutes:
          {
            totalSpan = this.ViewEndTime - this.ViewStartTime;
            this.Visibility = Visibility.Visible;
            residue = 0;
            cumWidth = 0;
            // Fractional minutes are truncated: 90.5 minutes gives 90 units, starting at
            // ViewStartTime plus i minutes.
            int spaces = (int)totalSpan.TotalMinutes;
            for (int i = 0; i < spaces; i++)
            {
              var forTime = this.ViewStartTime + TimeSpan.FromMinutes(i);
              double unitWidth = 1;
              if (!AddTimeUnit(forTime, unitWidth, TimeScaleType.Minutes, tmpTimeUnits, TimeScaleType.Minutes,
                                forTime.ToString("mm"),
                                forTime.ToString("d") + " " + forTime.ToString("htt"),
                                ref residue, ref cumWidth))
              {
                break;
              }
            }
            break;
          }
        case TimeScaleType.Hours:
          {
            this.Visibility = Visibility.Visible;
            residue = 0;
            cumWidth = 0;
            DateTime hourForTime = this.ViewStartTime;

            // The condition is inclusive, so a unit starting exactly at ViewEndTime is also added.
            while (hourForTime <= this.ViewEndTime)
            {
              double unitWidth = 1;
              if (hourForTime.Minute > 0)
              {
                // A partial first hour gets its share. For example, 10:20 gives 1 - 20/60 ≈ 0.667.
                unitWidth = 1 - (hourForTime.Minute / 60.0);
              }
              if (!AddTimeUnit(hourForTime, unitWidth, TimeScaleType.Hours, tmpTimeUnits, TimeScaleType.Hours,
                                hourForTime.ToString("HH"),
                                hourForTime.ToString("d") + " " + hourForTime.ToString("htt"),
                                ref residue, ref cumWidth))
              {
                break;
              }
              // Goes on from the next whole hour, so only the first unit can be partial.
              hourForTime = FloorToHour(hourForTime);
              hourForTime = hourForTime + TimeSpan.FromHours(1);
            }
            break;
          }
        case TimeScaleType.Days:
          {
            this.Visibility = Visibility.Visible;
            residue = 0;
            cumWidth = 0;
            DateTime currTime = this.ViewStartTime;
            while (currTime <= this.ViewEndTime)
            {
              double units = 1;
              if (currTime.Date < currTime)
              {
                // A start of 06:00 gives 1 - 360/1440 = 0.75 day.
                units = 1 - ((currTime - currTime.Date).TotalMinutes / (24 * 60));
              }

              if (!AddTimeUnit(currTime, units, TimeScaleType.Days, tmpTimeUnits, TimeScaleType.Days,
                                currTime.Day.ToString(),
                                currTime.ToString("d"),
                                ref residue, ref cumWidth))
              {
                break;
              }
              // Continues at the next midnight, so only the first day can be partial.
              currTime = currTime.Date + TimeSpan.FromDays(1);
            }
            break;
          }
        case TimeScaleType.Weeks:
          {
            totalSpan = this.ViewEndTime - this.ViewStartTime;
            double remainingSpace = totalSpan.TotalDays;
            DateTime StartTime = this.ViewStartTime;
            this.Visibility = Visibility.Visible;
            residue = 0;
            cumWidth = 0;
            while (remainingSpace > 0)
            {
              // Width is counted in days. remainingSpace ensures that the units together never
              // exceed the range.
              double daysInThisWeek = TimeComputingUtils.GetRemainingDaysInWeek(StartTime);
              // The start moves back by (7 - daysInThisWeek) days, using the value before
              // clipping. For example, 3 days moves it back 4 days, and AddDays(7) below then
              // gives the next week's start.
              StartTime = StartTime.AddDays(daysInThisWeek - 7);
              // The last week is cut to the days left in the view.
              if (daysInThisWeek > remainingSpace) daysInThisWeek = remainingSpace;

              if (!AddTimeUnit(StartTime, daysInThisWeek, TimeScaleType.Days, tmpTimeUnits, TimeScaleType.Weeks,
                                StartTime.ToString("MMMM dd, yyyy"),
                                StartTime.ToString("d") + " - " + StartTime.AddDays(7).AddDays(-1).ToString("d"),
                                ref residue, ref cumWidth))
              {
                break;
              }

              remainingSpace -= daysInThisWeek;
              StartTime = StartTime.AddDays(7);
            }
            break;
          }
        case TimeScaleType.Months:
          {
            totalSpan = this.ViewEndTime - this.ViewStartTime;
            double remainingSpace = totalSpan.TotalDays;
            DateTime StartTime = this.ViewStartTime;
            this.Visibility = Visibility.Visible;
            residue = 0;
            cumWidth = 0;

            while (remainingSpace > 0)
            {
              // The width is the days left in StartTime's month, cut at the end of the view. Only
              // the first and last months can be partial.
              double daysInThisMonth = TimeComputingUtils.GetRemainingDaysInMonth(StartTime);
              if (daysInThisMonth > remainingSpace) daysInThisMonth = remainingSpace;

              // The tooltip always shows the whole calendar month, even for a partial unit.
              var startTimeDate = new DateTime(StartTime.Year, StartTime.Month, 1, 0, 0, 0, DateTimeKind.Utc);
              if (!AddTimeUnit(StartTime, daysInThisMonth, TimeScaleType.Days, tmpTimeUnits, TimeScaleType.Months,
                                StartTime.ToString("Y"),
                                startTimeDate.ToString("d") + " - " + startTimeDate.AddMonths(1).AddDays(-1).ToString("d"),
                                ref residue, ref cumWidth))
              {
                break;
              }
              remainingSpace -= daysInThisMonth;
              StartTime = TimeComputingUtils.GetStartOfNextMonth(StartTime);
            }
            break;
          }
        case TimeScaleType.Years:
          {
            totalSpan = this.ViewEndTime - this.ViewStartTime;
            double remainingSpace = totalSpan.TotalDays;
            DateTime StartTime = this.ViewStartTime;
            this.Visibility = Visibility.Visible;
            residue = 0;
            cumWidth = 0;
            while (remainingSpace > 0)
            {
              // Same scheme as months, with the tooltip covering the full calendar year.
              double daysInThisYear = TimeComputingUtils.GetRemainingDaysInYear(StartTime);
              if (daysInThisYear > remainingSpace) daysInThisYear = remainingSpace;

              var startTimeDate = new DateTime(StartTime.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
              if (!AddTimeUnit(StartTime, daysInThisYear, TimeScaleType.Days, tmpTimeUnits, TimeScaleType.Years,
                                StartTime.ToString("yyyy"),
                                startTimeDate.ToString("d") + " - " + startTimeDate.AddYears(1).AddDays(-1).ToString("d"),
                                ref residue, ref cumWidth))
              {
                break;
              }

              remainingSpace -= daysInThisYear;
              StartTime = TimeComputingUtils.GetStartOfNextYear(StartTime);
            }
            break;
          }
        default: break;
      }
      // Assigned even when AddTimeUnit collapsed the header, in which case it holds what was
      // gathered before that.
      this.TimeUnits = tmpTimeUnits;
      var tsHeaders = GC.GanttChart.TimeSpanHeaders.GetVisibleTimeSpanHeaders();
      // Only the first two visible time-span headers are kept. Every later one is collapsed after
      // each rebuild.
      for (var i = 2; i < tsHeaders.Count; i++)
      {
        tsHeaders[i].Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Appends one unit to timeUnits. Returns false when the caller must stop: the header
    /// collapsed, or the accumulated width reached the chart's view width. residue and cumWidth
    /// carry state between calls within one rebuild.
    /// </summary>
    private bool AddTimeUnit(DateTime forTime, double unitWidth,
                             TimeScaleType unitType,
                             TimeUnits timeUnits,
                             TimeScaleType scaleType, string defTextString,
                             string defTTString,
                             ref double residue, ref double cumWidth)
    {
      string text = null, toolTipText = null, textFormat = null;

      if (this.RequireTimeUnitText)
      {
        // get the date/time formatting specifications
        if (HeaderInfo.IsProvideCustomHeaderTextHandlerSet)
        {
          var customHeaderTextEvent = new ProvideCustomHeaderTextEventArgs(forTime);
          HeaderInfo.OnProvideCustomHeaderText(customHeaderTextEvent);
          text = customHeaderTextEvent.Text;
          toolTipText = customHeaderTextEvent.TooltipText;
        }
        if (text == null)
        {
          if (string.IsNullOrEmpty(HeaderInfo.TextFormat))
          {
            text = defTextString;
          }
          else if (HeaderInfo.TextFormat.Contains('|'))
          {
            // WPF String formatting doesn't allow for nested formatting, so we will allow users to 
            // combine string format specifications using the pipe (|) character. Sadly, this solution
            // introduces a little overhead, because we can now allow calls to ToString for each time
            // unit. However, this solution provides a large degree of flexibility and accomodates 
            // time-saving formatting instructions that many users will require. 
            // Besides, only a handful of time unit formats will be shown at one time, so the overhead is
            // quite negligable. 
            textFormat = HeaderInfo.TextFormat; // store the actual spec to be used later
            // A non-empty placeholder is set so that the null check cannot apply the default text.
            // The piped format travels in TextFormat on the unit.
            text = " ";
          }
          else
          {
            // A format that throws leaves text null.
            try
            {
              text = forTime.ToString(HeaderInfo.TextFormat);
            }
            catch
            {
            }
          }
        }
        if (toolTipText == null)
        {
          toolTipText = defTTString;
        }
      }
      // The length in unitType is converted to the base type named by HeaderInfo, then scaled to
      // pixels. For example, 0.75 day with a base width of 25 gives 18.75 when the base is days.
      double unitWithBaseUnit = TimeComputingUtils.ConvertToUnitsOfBaseType(this.HeaderInfo.BaseTimeScaleType, unitType, unitWidth)
        * BaseTimeUnitWidth;
      // Applies only when adding the second unit. If both it and the first are narrower than the
      // threshold, the whole header is hidden and the loop stops.
      if (timeUnits.Count == 1 && timeUnits[0].Width < GC.MinTimeUnitWidthForHeaderVisibility && unitWithBaseUnit < GC.MinTimeUnitWidthForHeaderVisibility)
      {
        this.Visibility = Visibility.Collapsed;
        return false;
      }
      timeUnits.Add(new TimeUnit() { Text = text, TextFormat = textFormat, ToolTipText = toolTipText, Type = scaleType, Width = FloorWidth(unitWithBaseUnit, ref residue)
      , Tag = forTime
      , IsWorkingTime = TimeComputingUtils.IsWorkingTime(forTime, scaleType, GetWorkTimeSchedule())
      });

      // One unit can never be wider than the view.
      if (timeUnits.Last().Width > GC.GanttChart.ViewWidth)
      {
        timeUnits.Last().Width = GC.GanttChart.ViewWidth;
      }

      //Do not allow the time units to overflow view, trim if overflown
      cumWidth += timeUnits.Last().Width;

      // With a view width of 500, 480 used so far and a unit of 50, the total is 530, the overflow
      // is 30 and the unit is cut to 20. The loop then ends.
      if (cumWidth >= GC.GanttChart.ViewWidth)
      {
        double overFlow = cumWidth - GC.GanttChart.ViewWidth;
        double trimedWidth = timeUnits.Last().Width - overFlow;
        if (trimedWidth > 0) timeUnits.Last().Width = trimedWidth;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Supplies the schedule that IsWorkingTime uses to flag each unit.
    /// </summary>
    protected abstract WorkTimeSchedule GetWorkTimeSchedule();

    /// <summary>
    /// Rounds down to whole pixels but passes on the dropped fraction. Widths of 12.4, 12.4 and
    /// 12.4 become 12 (residue 0.4), 12 (residue 0.8) and 13 (residue 0.2), so the sum stays within
    /// a pixel of the exact total.
    /// </summary>
    protected double FloorWidth(double width, ref double residue)
    {
      width = width + residue;
      var flooredWidth = Math.Floor(width);
      residue = width - flooredWidth;
      return flooredWidth;
    }
  }
}

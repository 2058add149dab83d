/*
 * Keeps a choice of time-scale headers plus sizing limits and applies them to a GanttBase once one
 * is assigned to BoundGantt. The choice lives in a checked list over the header definitions, and
 * SelectedHeaders rebuilds from it on every read; the first selected header is used as the top
 * header and the last as the bottom one. Binding validates the limits, replaces the gantt's
 * headers with the selection, derives its minimum, maximum and starting base time unit width, and
 * subscribes to Zoomed (only when auto-hiding) and CanAllowBTUW. Rebinding, clearing BoundGantt or
 * Dispose unhooks those two handlers from the previous gantt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MelleRa.Windows.Controls.Gantt.Utils {
  public class GanttChartTimeScaleHeaderSettings : IDisposable {
    TimeScaleHeaderDefinitions _hdrs;
    CheckedListBoxSourceList<TimeScaleHeaderDefinition> _chckdLstItmsSrc;
    private GanttBase _boundGantt;

    public GanttChartTimeScaleHeaderSettings(TimeScaleHeaderDefinitions headers) :
      this(headers, null) { }

    public GanttChartTimeScaleHeaderSettings(TimeScaleHeaderDefinitions headers,
      List<TimeScaleHeaderDefinition> selHeaders) {
      // A DefaultBottomHeaderWidth of -1 means the width is derived from the bottom header's base
      // scale type in GetDefaultBottomHeaderWidth.
      AutoHidingTimeScaleHeaders = true;
      MaximumTimeScaleHeadersCount = GanttChart.MaximumTimeScaleHeadersCount;
      DefaultBottomHeaderWidth = -1;
      BottomHeaderMaxWidth = 35;
      TopHeaderMinWidth = 40;
      // With selHeaders null, as from the one-argument constructor, every header starts checked;
      // headers must not be null because the list constructor enumerates it.
      _chckdLstItmsSrc = new CheckedListBoxSourceList<TimeScaleHeaderDefinition>(headers,
        selHeaders);
      TimeScaleHeaders = headers;
    }

    public void Dispose() {
      BoundGantt = null;
    }

    public bool AutoHidingTimeScaleHeaders { get; set; }
    public int MaximumTimeScaleHeadersCount { get; set; }
    public double BottomHeaderMaxWidth { get; set; }
    public double TopHeaderMinWidth { get; set; }
    public double DefaultBottomHeaderWidth { get; set; }
    public bool ResizeToFit { get; set; }

    public TimeScaleHeaderDefinitions TimeScaleHeaders {
      get { return _hdrs; }
      set { _hdrs = value; }
    }

    /// <summary>
    /// A new list on each read, in TimeScaleHeaders order, so editing the returned list changes no
    /// selection.
    /// </summary>
    public List<TimeScaleHeaderDefinition> SelectedHeaders {
      get { return _chckdLstItmsSrc.SelectedItems; }
    }


    /// <summary>
    /// The clone shares the same TimeScaleHeaders object and checks the same definitions, but gets
    /// its own checked list and starts with no bound gantt.
    /// </summary>
    public GanttChartTimeScaleHeaderSettings Clone() {
      return new GanttChartTimeScaleHeaderSettings(TimeScaleHeaders,
        SelectedHeaders) {
          AutoHidingTimeScaleHeaders = this.AutoHidingTimeScaleHeaders,
          BottomHeaderMaxWidth = this.BottomHeaderMaxWidth,
          DefaultBottomHeaderWidth = this.DefaultBottomHeaderWidth,
          MaximumTimeScaleHeadersCount = this.MaximumTimeScaleHeadersCount,
          TopHeaderMinWidth = this.TopHeaderMinWidth,
          ResizeToFit = this.ResizeToFit
        };
    }

    /// <summary>
    /// Compares the six scalar settings, TimeScaleHeaders through its type's != operator, and the
    /// selections by count plus membership, so selection order does not matter.
    /// </summary>
    public static bool operator ==(GanttChartTimeScaleHeaderSettings left, GanttChartTimeScaleHeaderSettings right) {
      if (((object)left == null) && ((object)right == null))
        return true;

      if (((object)left == null) || ((object)right == null))
        return false;

      if (left.AutoHidingTimeScaleHeaders != right.AutoHidingTimeScaleHeaders)
        return false;

      if (left.BottomHeaderMaxWidth != right.BottomHeaderMaxWidth) {
        return false;
      }

      if (left.DefaultBottomHeaderWidth != right.DefaultBottomHeaderWidth) {
        return false;
      }

      if (left.MaximumTimeScaleHeadersCount != right.MaximumTimeScaleHeadersCount)
        return false;

      if (left.TopHeaderMinWidth != right.TopHeaderMinWidth)
        return false;

      if (left.ResizeToFit != right.ResizeToFit)
        return false;

      if (left.TimeScaleHeaders != right.TimeScaleHeaders) {
        return false;
      }

      if (left.SelectedHeaders.Count != right.SelectedHeaders.Count) {
        return false;
      }

      foreach (TimeScaleHeaderDefinition thInL in left.SelectedHeaders) {
        if (right.SelectedHeaders.IndexOf(thInL) == -1) {
          return false;
        }
      }
      return true;
    }

    public static bool operator !=(GanttChartTimeScaleHeaderSettings left,
      GanttChartTimeScaleHeaderSettings right) {
      return !(left == right);
    }

    [XmlIgnore]
    public CheckedListBoxSourceList<TimeScaleHeaderDefinition> HeadersList {
      get { return _chckdLstItmsSrc; }
    }

    [XmlIgnore]
    public GanttBase BoundGantt {
      // Assigning the gantt already bound does nothing; otherwise the old gantt is unhooked first,
      // and a non-null new one is validated and configured, which can throw.
      set {
        if (_boundGantt != value) {
          if (_boundGantt != null)
            ClearGanttBinding(_boundGantt);

          _boundGantt = value;

          if (_boundGantt != null)
            ApplySettingsOnGantt();
        }
      }
      get {
        return _boundGantt;
      }
    }

    private void ApplySettingsOnGantt() {
      GanttBase gantt = BoundGantt;
      // All checks run before the gantt is touched, so invalid settings throw without changing its
      // headers or widths.
      if (MaximumTimeScaleHeadersCount < 1) {
        throw new Exception(
          "MaximumTimeScaleHeadersCount cannot be less than 1.");
      }

      if ((BottomHeaderMaxWidth < 10) || (BottomHeaderMaxWidth > 200)) {
        throw new Exception(
          "BottomHeaderMaxWidth cannot be less than 10 or greater than 200.");
      }

      if ((TopHeaderMinWidth < 10) || (TopHeaderMinWidth > 400)) {
        throw new Exception(
          "TopHeaderMinWidth cannot be less than 10 or greater than 400.");
      }

      if ((DefaultBottomHeaderWidth < -1) || (DefaultBottomHeaderWidth > 100)) {
        throw new Exception(
          "DefaultBottomHeaderWidth cannot be less than -1 or greater than 100.");
      }

      if (TimeScaleHeaders == null) {
        throw new Exception(
          "TimeScaleHeaders in GanttChartTimeScaleHeaderSettings cannot be null when BoundGantt property is set.");
      }

      if (SelectedHeaders.Count == 0) {
        throw new Exception(
          "There are no selected TimeScaleHeaders to apply on the gantt in the call to ApplySettingsOnGantt.");
      }

      using (new DelayUpdates()) {
        ApplyTimeScaleHeaderSettings();
        // The minimum must be set before the maximum, because GetPreferredMaximumBaseTimeUnitWidth
        // raises its result to the gantt's current minimum.
        gantt.BaseTimeUnitWidthMinimum = GetPreferredMinimumBaseTimeUnitWidth();
        gantt.BaseTimeUnitWidthMaximum = GetPreferredMaximumBaseTimeUnitWidth();
        // The starting width is the default bottom width in base units clamped to the range; with
        // min 1.33 and max 35, a default of 25 stays 25 and 50 becomes 35.
        double minimum = GetDefaultBaseTimeUnitWidth();
        if (minimum < gantt.BaseTimeUnitWidthMinimum)
          minimum = gantt.BaseTimeUnitWidthMinimum;

        if (minimum > gantt.BaseTimeUnitWidthMaximum)
          minimum = gantt.BaseTimeUnitWidthMaximum;

        gantt.BaseTimeUnitWidth = minimum;
        // While GanttChart is still null, ResizeToFit is set from a TemplateApplied handler
        // instead.
        if (gantt.GanttChart != null)
          gantt.GanttChart.ResizeToFit = ResizeToFit;
        else
          gantt.TemplateApplied += (sender, e) => gantt.GanttChart.ResizeToFit = ResizeToFit;

        if (AutoHidingTimeScaleHeaders)
          gantt.Zoomed += gantt_Zoomed;

        gantt.CanAllowBTUW += gantt_CanAllowBTUW;
        // One pass right away trims a selection larger than MaximumTimeScaleHeadersCount, even
        // when auto-hiding is off.
        UpdateHeadersOnZoom(gantt);
      }
    }

    /// <summary>
    /// If the top selected header is already shown, Allow is left untouched; otherwise the width is
    /// allowed only when that header, its base-unit count times the proposed width, reaches
    /// MinTimeUnitWidthForHeaderVisibility, e.g. 30 units at 2 gives 60.
    /// </summary>
    void gantt_CanAllowBTUW(object sender, CanAllowBTUWEventArgs args) {
      double newBTUW = args.NewBTUW;
      List<TimeScaleHeaderDefinition> appliedHeaders = SelectedHeaders;
      if (_boundGantt.TimeScaleHeaders.IndexOf(appliedHeaders.First()) != -1)
        return;

      double calcWidthForTopMost = _boundGantt.GetCurrentTimeUnitsForBaseType(
        appliedHeaders.First()) * newBTUW;
      args.Allow = (calcWidthForTopMost >= _boundGantt.MinTimeUnitWidthForHeaderVisibility);
    }

    /// <summary>
    /// Rebuilds the gantt's headers from scratch, leaving placement to InsertInOrder; needs
    /// BoundGantt to be set.
    /// </summary>
    public void ApplyTimeScaleHeaderSettings() {
      GanttBase gantt = BoundGantt;
      gantt.TimeScaleHeaders.Clear();
      foreach (TimeScaleHeaderDefinition hdr in SelectedHeaders) {
        gantt.TimeScaleHeaders.InsertInOrder(hdr);
      }
    }

    private void ClearGanttBinding(GanttBase gantt) {
      gantt.Zoomed -= gantt_Zoomed;
      gantt.CanAllowBTUW -= gantt_CanAllowBTUW;
    }

    private void gantt_Zoomed(object sender, ZoomedEventArgs args) {
      GanttBase gantt = sender as GanttBase;
      UpdateHeadersOnZoom(gantt);
    }

    /// <summary>
    /// Only acts when more headers are selected than the maximum. Walking from the last toward the
    /// first, missing headers are added and those IsHeaderViewable accepts are counted; once the
    /// count reaches the maximum, earlier ones are removed. With four selected, maximum 3 and all
    /// viewable, the first is removed; if the last is not viewable, all four stay.
    /// </summary>
    private void UpdateHeadersOnZoom(GanttBase gantt) {
      List<TimeScaleHeaderDefinition> appliedHeaders = SelectedHeaders;
      if (appliedHeaders.Count == 0)
        return;

      if ((appliedHeaders.Last() == null) || (appliedHeaders.Count <= MaximumTimeScaleHeadersCount))
        return;

      //Add headers from right to left based on the width
      int hdrCount = 0;
      for (int i = appliedHeaders.Count - 1; i >= 0; --i) {
        if (hdrCount < MaximumTimeScaleHeadersCount) {
          if (gantt.TimeScaleHeaders.IndexOf(appliedHeaders[i]) == -1)
            gantt.TimeScaleHeaders.InsertInOrder(appliedHeaders[i]);

          if (gantt.IsHeaderViewable(appliedHeaders[i], gantt.BaseTimeScaleType))
            hdrCount++;

        } else {
          gantt.TimeScaleHeaders.Remove(appliedHeaders[i]);
        }
      }
    }

    /// <summary>
    /// Returns the minimum acceptable base timeunit width as determined by
    /// several properties in this object.
    /// </summary>
    private double GetPreferredMinimumBaseTimeUnitWidth() {
      // Sizes base units so the top header is at least TopHeaderMinWidth wide: a Days base with a
      // Months top header and 40 gives 40 / 30, about 1.33 per day.
      List<TimeScaleHeaderDefinition> appliedHeaders = SelectedHeaders;
      if (appliedHeaders.Count == 0)
        return 20;

      TimeScaleType baseType = appliedHeaders.Last().BaseTimeScaleType;
      baseType = GanttBase.AdjustBaseScaleType(baseType);
      TimeScaleType hdrType = appliedHeaders.First().Type;

      return ConvertWidths(baseType, hdrType, TopHeaderMinWidth);
    }

    /// <summary>
    /// Returns the maximum acceptable base timeunit width as determined by
    /// several properties in this object.
    /// </summary>
    private double GetPreferredMaximumBaseTimeUnitWidth() {
      // Converts BottomHeaderMaxWidth for the bottom header's own type, e.g. Days over Days keeps
      // 35; reads _boundGantt, so it only works while bound.
      List<TimeScaleHeaderDefinition> appliedHeaders = SelectedHeaders;
      if (appliedHeaders.Count == 0)
        return 40;

      TimeScaleType baseType = appliedHeaders.Last().BaseTimeScaleType;
      baseType = GanttBase.AdjustBaseScaleType(baseType);
      TimeScaleType hdrType = appliedHeaders.Last().Type;

      double preferred = ConvertWidths(baseType, hdrType, BottomHeaderMaxWidth);

      //We have somehow calculated a BTUW that is smaller than Minimum,
      // so set it back to min
      if (preferred < _boundGantt.BaseTimeUnitWidthMinimum)
        preferred = _boundGantt.BaseTimeUnitWidthMinimum;

      return preferred;
    }

    /// <summary>
    /// With an Hours base and a Days bottom header, the automatic 25 becomes 25 / 24, about 1.04.
    /// </summary>
    private double GetDefaultBaseTimeUnitWidth() {
      List<TimeScaleHeaderDefinition> appliedHeaders = SelectedHeaders;
      if (appliedHeaders.Count == 0)
        return GetDefaultBottomHeaderWidth();

      TimeScaleType baseType = appliedHeaders.Last().BaseTimeScaleType;
      baseType = GanttBase.AdjustBaseScaleType(baseType);
      TimeScaleType hdrType = appliedHeaders.Last().Type;

      return ConvertWidths(baseType, hdrType, GetDefaultBottomHeaderWidth());
    }

    private double GetDefaultBottomHeaderWidth() {
      // -1 selects an automatic width from the bottom header's base type, or from Days when
      // nothing is selected.
      if (DefaultBottomHeaderWidth == -1) {
        TimeScaleType baseTimeScaleType = TimeScaleType.Days;
        if (SelectedHeaders.Count > 0)
          baseTimeScaleType = SelectedHeaders.Last().BaseTimeScaleType;
        switch (baseTimeScaleType) {
          case TimeScaleType.Weeks:
            return 65;
          case TimeScaleType.Months:
            return 50;
          case TimeScaleType.Years:
            return 100;
          case TimeScaleType.Minutes:
          case TimeScaleType.Hours:
          case TimeScaleType.Days:
          default:
            return 25;
        }
      }
      return DefaultBottomHeaderWidth;
    }

    /// <summary>
    /// Divides a width meant for one unit of type by the count of baseType units in it, using
    /// 30-day months and 365-day years; e.g. a Minutes base with a Days type turns 1440 into 1. A
    /// Weeks, Months, Years or any other base returns the width unchanged, and each base's last
    /// branch covers every type not tested before it.
    /// </summary>
    private double ConvertWidths(TimeScaleType baseType,
      TimeScaleType type, double width) {

      if (baseType == type)
        return width;

      switch (baseType) {
        case TimeScaleType.Minutes:
          if (type == TimeScaleType.Years)
            return (width / (365 * 24 * 60));

          if (type == TimeScaleType.Months)
            return (width / (30 * 24 * 60));

          if (type == TimeScaleType.Weeks)
            return (width / (7 * 24 * 60));

          if (type == TimeScaleType.Days)
            return (width / (24 * 60));

          return width / 60;

        case TimeScaleType.Hours:
          if (type == TimeScaleType.Years)
            return (width / (365 * 24));
          if (type == TimeScaleType.Months)
            return (width / (30 * 24));
          if (type == TimeScaleType.Weeks)
            return (width / (7 * 24));
          return (width / (24));

        case TimeScaleType.Days:
          if (type == TimeScaleType.Years)
            return (width / (365));

          if (type == TimeScaleType.Months)
            return (width / (30));

          return (width / (7));
        default:
          return width;
      }
    }
  }
}

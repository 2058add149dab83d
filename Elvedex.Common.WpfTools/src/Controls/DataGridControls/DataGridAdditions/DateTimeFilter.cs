using System;
using System.Windows.Controls;

namespace Elvedex.Common.WpfTools.Controls.DataGridControls.DataGridAdditions
{
  /// <summary>
  /// A range of dates picked from calendars.
  /// </summary>
  public class DateTimeFilter : RangeFilter<DateTime>
  {
    private readonly DatePicker _down;

    private readonly DatePicker _top;

    public DateTimeFilter(DateTime? downValue, DateTime? topValue)
      : this(new DatePicker { SelectedDate = downValue }, new DatePicker { SelectedDate = topValue })
    {
    }

    private DateTimeFilter(DatePicker down, DatePicker top)
      : base(down, top)
    {
      _down = down;
      _top = top;
    }

    public override DateTime? DownValue
    {
      get { return _down.SelectedDate; }
    }

    public override DateTime? TopValue
    {
      get { return _top.SelectedDate; }
    }
  }
}

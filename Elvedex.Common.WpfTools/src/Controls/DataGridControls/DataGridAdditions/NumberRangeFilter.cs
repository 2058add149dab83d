using System;
using System.Globalization;
using System.Windows.Controls;

namespace Elvedex.Common.WpfTools.Controls.DataGridControls.DataGridAdditions
{
  /// <summary>
  /// A range of numbers typed as text, with '.' or ',' as the separator; text that is not a
  /// number leaves that end open.
  /// </summary>
  public abstract class NumberRangeFilter<T> : RangeFilter<T> where T : struct
  {
    private readonly TextBox _down;

    private readonly TextBox _top;

    protected NumberRangeFilter(T? downValue, T? topValue)
      : this(new TextBox { MinWidth = 70 }, new TextBox { MinWidth = 70 })
    {
      _down.Text = downValue.HasValue ? Convert.ToString(downValue.Value, CultureInfo.CurrentCulture) : string.Empty;
      _top.Text = topValue.HasValue ? Convert.ToString(topValue.Value, CultureInfo.CurrentCulture) : string.Empty;
    }

    private NumberRangeFilter(TextBox down, TextBox top)
      : base(down, top)
    {
      _down = down;
      _top = top;
    }

    public override T? DownValue
    {
      get { return Parse(_down.Text); }
    }

    public override T? TopValue
    {
      get { return Parse(_top.Text); }
    }

    protected virtual T? Limit(T value)
    {
      return value;
    }

    private T? Parse(string text)
    {
      decimal number;
      if (string.IsNullOrWhiteSpace(text) || !decimal.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
      {
        return null;
      }
      return Limit((T)Convert.ChangeType(number, typeof(T), CultureInfo.InvariantCulture));
    }
  }
}

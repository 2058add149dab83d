using System;

namespace Elvedex.Common.WpfTools.Controls.DataGridControls.DataGridAdditions
{
  /// <summary>
  /// A range of double values, kept within MinValue and MaxValue.
  /// </summary>
  public class DoubleFilter : NumberRangeFilter<double>
  {
    public DoubleFilter(double? downValue, double? topValue)
      : base(downValue, topValue)
    {
    }

    public double MinValue { get; set; } = double.MinValue;

    public double MaxValue { get; set; } = double.MaxValue;

    protected override double? Limit(double value)
    {
      return Math.Min(Math.Max(value, MinValue), MaxValue);
    }
  }
}

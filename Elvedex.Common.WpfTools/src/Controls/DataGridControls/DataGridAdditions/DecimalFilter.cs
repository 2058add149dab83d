namespace Elvedex.Common.WpfTools.Controls.DataGridControls.DataGridAdditions
{
  /// <summary>
  /// A range of decimal values.
  /// </summary>
  public class DecimalFilter : NumberRangeFilter<decimal>
  {
    public DecimalFilter(decimal? downValue, decimal? topValue)
      : base(downValue, topValue)
    {
    }
  }
}

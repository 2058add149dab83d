using System.Windows;
using System.Windows.Controls;

namespace Elvedex.Common.WpfTools.Controls.DataGridControls.DataGridAdditions
{
  /// <summary>
  /// Two editors, "from" and "to", of a range filter; with neither set there is no filter.
  /// </summary>
  public abstract class RangeFilter<T> : StackPanel where T : struct
  {
    protected RangeFilter(FrameworkElement downEditor, FrameworkElement topEditor)
    {
      Orientation = Orientation.Horizontal;
      Children.Add(new TextBlock { Text = "от", Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
      Children.Add(downEditor);
      Children.Add(new TextBlock { Text = "до", Margin = new Thickness(4, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
      Children.Add(topEditor);
    }

    public abstract T? DownValue { get; }

    public abstract T? TopValue { get; }

    public bool NoFilter
    {
      get { return DownValue == null && TopValue == null; }
    }
  }
}

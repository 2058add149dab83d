using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Elvedex.Common.WpfTools.Controls.DataGridControls.DataGridAdditions
{
  /// <summary>
  /// Choice of several values of a list; with none chosen there is no filter.
  /// </summary>
  public class ListFilter : ListBox
  {
    public ListFilter(IEnumerable items, IList<object> testValues)
    {
      MinWidth = 150;
      MaxHeight = 300;
      SelectionMode = SelectionMode.Multiple;
      ItemsSource = items;
      if (testValues != null)
      {
        foreach (var value in testValues)
        {
          SelectedItems.Add(value);
        }
      }
    }

    public IList<object> ChooseValues
    {
      get { return SelectedItems.Cast<object>().ToList(); }
    }

    public bool NoFilter
    {
      get { return SelectedItems.Count == 0; }
    }
  }
}

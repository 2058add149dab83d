using System.Collections.Generic;
using System.Windows.Controls;

namespace Elvedex.Common.WpfTools.Controls.DataGridControls.DataGridAdditions
{
  /// <summary>
  /// Choice of Yes, No or All; a null SelectedValue (All) means no filter.
  /// </summary>
  public class BoolFilter : ComboBox
  {
    public BoolFilter(bool? value)
    {
      MinWidth = 120;
      DisplayMemberPath = "Value";
      SelectedValuePath = "Key";
      ItemsSource = new List<KeyValuePair<bool?, string>>
      {
        new KeyValuePair<bool?, string>(null, "Все"),
        new KeyValuePair<bool?, string>(true, "Да"),
        new KeyValuePair<bool?, string>(false, "Нет")
      };
      SelectedValue = value;
    }
  }
}

using System.Collections;
using System.Windows.Controls;

namespace Elvedex.Common.WpfTools.Controls.DataGridControls.DataGridAdditions
{
  /// <summary>
  /// Choice of one enum value among variants with Key and Value; a null SelectedValue means no
  /// filter.
  /// </summary>
  public class EnumFilter : ComboBox
  {
    public EnumFilter(IList variants, object value)
    {
      MinWidth = 120;
      DisplayMemberPath = "Value";
      SelectedValuePath = "Key";
      ItemsSource = variants;
      SelectedValue = value;
    }
  }
}

using System.Windows.Controls;

namespace Elvedex.Common.WpfTools.Controls.DataGridControls.DataGridAdditions
{
  /// <summary>
  /// The text that the values must contain; blank text means no filter.
  /// </summary>
  public class StringFilter : TextBox
  {
    public StringFilter(string testString)
    {
      MinWidth = 150;
      Text = testString ?? string.Empty;
    }

    public string TestString
    {
      get { return Text; }
    }
  }
}

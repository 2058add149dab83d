using System.Windows.Controls;

namespace Elvedex.SYRELIN.Controls.Controls
{
    /// <summary>
    /// Text box for the search text of a list.
    /// </summary>
    public class SearchTextBox : TextBox
    {
    }
}

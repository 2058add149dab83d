// Stand-in for Xceed.Wpf.Toolkit (CheckComboBox): a plain items control with the selector's members; no look or behaviour.
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class CheckComboBox : Selector
    {
    }
}

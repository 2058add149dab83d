/*
 * A bare WPF Control with no members beyond an empty constructor.
 */
using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.View.PlanGantt
{
    public class RibbonScaleContainer : Control
    {
        public RibbonScaleContainer()
        {
        }
    }
}

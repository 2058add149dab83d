/*
 * Distinguishes layouts for a single plan from layouts for plan lists.
 */
namespace Elvedex.SYRELIN.Data.Models.Layouts
{
    public enum LayoutType
    {
        Plan,
        PlanList
    }
}

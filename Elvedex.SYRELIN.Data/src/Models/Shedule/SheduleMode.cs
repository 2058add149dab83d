/*
 * Whether a schedule tracks working time or a load percentage.
 */
namespace Elvedex.SYRELIN.Data.Models.Shedule
{
    public enum SheduleMode
    {
        Working,
        LoadPercent
    }
}

/*
 * Period choices: none, week, month, quarter, year, or past.
 */
namespace Elvedex.SYRELIN.Data.Models
{
    public enum TimePeriodType
    {
        None,
        Week,
        Month,
        Quarter,
        Year,
        Past
    }
}

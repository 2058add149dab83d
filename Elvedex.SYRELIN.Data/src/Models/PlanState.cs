/*
 * Plan states, numbered implicitly from 0 to 6 in declaration order, so reordering the members
 * changes their values.
 */
namespace Elvedex.SYRELIN.Data.Models
{
    public enum PlanState
    {
        Planned,
        Booked,
        Started,
        Finished,
        Archived,
        Template,
        Base,
    }
}

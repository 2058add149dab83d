/*
 * Exposes the data-model Resource behind an object, read-only.
 */
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    public interface IPlanResource
    {
        Resource Resource { get; }
    }
}

using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    /// <summary>
    /// Объект Короткий план
    /// </summary>
    public interface IShortPlan : IBaseDataHolder
    {
        /// <summary>
        /// Состояние
        /// </summary>
        PlanState State { get; }
    }
}

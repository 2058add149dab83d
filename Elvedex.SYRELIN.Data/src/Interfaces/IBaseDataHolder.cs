/*
 * Exposes optional base start and end times; either may be null.
 */
using System;

namespace Elvedex.SYRELIN.Data.Interfaces
{
    public interface IBaseDataHolder
    {
        DateTime? BaseStartTime { get; }
        DateTime? BaseEndTime { get; }
    }
}

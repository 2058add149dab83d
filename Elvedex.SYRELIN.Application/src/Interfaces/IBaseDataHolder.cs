/*
 * Exposes optional start and end times, either of which may be null.
 */
using System;

namespace Elvedex.SYRELIN.Application.Interfaces
{
    public interface IBaseDataHolder
    {
        DateTime? BaseStartTime { get; }

        DateTime? BaseEndTime { get; }
    }
}

/*
 * Internal contract for items that carry a settable Guid identifier.
 */
using System;

namespace Elvedex.SYRELIN.Data.Interfaces
{
    internal interface ISyrelinSerializable
    {
        Guid GuidId { get; set; }
    }
}

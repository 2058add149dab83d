/*
 * Records whether a resource is in the pool and its dismissal date.
 */
using System;

namespace Elvedex.SYRELIN.Data.Models
{
    public struct GlobalResourcePoolRecord
    {
        public string ResourceId;
        public bool InPool;
        public DateTime DismissalDate;
    }
}

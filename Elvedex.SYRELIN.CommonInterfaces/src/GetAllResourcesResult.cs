/*
 * Value type that returns three resource lists from one call: all resources, the allowed ones and
 * the pool.
 */
using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public struct GetAllResourcesResult
    {
        public List<Resource> All;
        public List<Resource> Allowed;
        public List<Resource> Pool;

        public GetAllResourcesResult(List<Resource> all, List<Resource> allowed, List<Resource> pool)
        {
            // Resets every field before assignment. The lists are stored by reference and not
            // copied, so later changes to the caller's lists show through.
            this = default(GetAllResourcesResult);
            All = all;
            Allowed = allowed;
            Pool = pool;
        }
    }
}

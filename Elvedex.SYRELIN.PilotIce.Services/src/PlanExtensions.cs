/*
 * Looks up a plan by comparing its SaveId, parsed as a Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public static class PlanExtensions
    {
        public static Plan GetById(this IEnumerable<Plan> items, Guid id)
        {
            // Returns default on no match and throws on several matches or a malformed SaveId.
            return items.SingleOrDefault(x => new Guid(x.SaveId) == id);
        }
    }
}

/*
 * Contract for tracking the active users of a plan: list them, add one, remove one (optionally
 * under a Transaction), or remove all.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface IActiveUserService
    {
        Task<List<ActiveUser>> GetActiveUsersAsync(Plan plan);

        Task AddActiveUserAsync(Plan plan);

        Task RemoveActiveUserAsync(Plan plan, Transaction transaction);

        Task RemoveActiveUserAsync(Plan plan);

        Task RemoveAllActiveUsersAsync(Plan plan);
    }
}

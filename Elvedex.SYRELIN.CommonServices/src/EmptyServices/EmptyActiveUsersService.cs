/*
 * Implements the active-user interface without keeping any state. Both queries return a new empty
 * list, and every add or remove call does nothing. The async versions hand back tasks that are
 * already completed, so awaiting them never blocks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonServices.EmptyServices
{
    public class EmptyActiveUsersService : IActiveUserService
    {
        public List<ActiveUser> GetActiveUsersPlan(Plan plan)
        {
            return new List<ActiveUser>();
        }

        public void AddActiveUser(Plan plan)
        {
            
        }

        public void RemoveActiveUser(Plan plan, Transaction transaction)
        {
            
        }

        public void RemoveActiveUser(Plan plan)
        {
            
        }

        public Task<List<ActiveUser>> GetActiveUsersAsync(Plan plan)
        {
            return Task.FromResult(new List<ActiveUser>());
        }

        public Task AddActiveUserAsync(Plan plan)
        {
            // Task.FromResult(true) is used only as a completed Task. Because the method returns
            // plain Task, callers can observe completion but cannot read the true value.
            return Task.FromResult(true);
        }

        public Task RemoveActiveUserAsync(Plan plan, Transaction transaction)
        {
            return Task.FromResult(true);
        }

        public Task RemoveActiveUserAsync(Plan plan)
        {
            return Task.FromResult(true);
        }

        public Task RemoveAllActiveUsersAsync(Plan plan)
        {
            return Task.FromResult(true);
        }
    }
}

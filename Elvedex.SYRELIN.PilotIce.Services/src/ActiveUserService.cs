/*
 * Keeps the list of a plan's active users as a serialized ActiveUser array in the "ActiveUsers"
 * attribute of the object whose id is the plan's SaveId. Each async method subscribes to that
 * object, reads and deserializes the attribute, and treats a null result as an empty list. A
 * method that changes the list serializes it again and writes it back through an EditObject
 * builder, SetAttribute and Apply. Entries with a default ResourceId are dropped whenever the list
 * is written, except by RemoveAllActiveUsersAsync, which writes an empty array. The synchronous
 * members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.PilotIce.Services.Stores;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public sealed class ActiveUserService : StoreBase, IActiveUserService
    {
        public ActiveUserService(IAsconApiFacade asconApi)
            : base(asconApi)
        {
        }

        public async Task<List<ActiveUser>> GetActiveUsersAsync(Plan plan)
        {
            var data = await AsconApi.SubscribeObjectAsync(new Guid(plan.SaveId));
            var activeUsers = data.GetAttribute<string>("ActiveUsers");
            return (Deserialize<ActiveUser[]>(activeUsers) ?? new ActiveUser[] { }).ToList();

        }

        /// <summary>
        /// Adds the current user from ResourceCache. Nothing is written when an entry with the same
        /// ResourceId is already stored, so calling this twice leaves a single entry.
        /// </summary>
        public async Task AddActiveUserAsync(Plan plan)
        {
            var resource = ResourceCache.CurrentUser;
            var newActiveUser = new ActiveUser { Name = resource.Name, ResourceId = resource.ResourceId };
            var data = await AsconApi.SubscribeObjectAsync(new Guid(plan.SaveId));
            var activeUsersString = data.GetAttribute<string>("ActiveUsers");
            var arr = Deserialize<ActiveUser[]>(activeUsersString) ?? new ActiveUser[] { };
            var current = arr.ToList();
            if (AddToListIfNotExists(current, newActiveUser))
            {
                // Entries with a default ResourceId are filtered out here, so they never reach the
                // stored text, even if they were present before.
                var str = Serialize(current.Where(x => x.ResourceId != default(ResourceId)).ToArray());
                var builder = AsconApi.EditObject(data);
                builder.SetAttribute("ActiveUsers", str);
                AsconApi.Apply(builder);


            }
        }

        public async Task RemoveAllActiveUsersAsync(Plan plan)
        {
            var data = await AsconApi.SubscribeObjectAsync(new Guid(plan.SaveId));
            // Overwrites the attribute without reading it first, so the stored list always ends up
            // empty.
            var str = Serialize(new ActiveUser[0]);
            var builder = AsconApi.EditObject(data);
            builder.SetAttribute("ActiveUsers", str);
            AsconApi.Apply(builder);
        }

        /// <summary>
        /// Delegates to the overload without a transaction, so both overloads remove the user in
        /// the same way.
        /// </summary>
        public Task RemoveActiveUserAsync(Plan plan, Transaction transaction)
        {
            return RemoveActiveUserAsync(plan);
        }


        public async Task RemoveActiveUserAsync(Plan plan)
        {
            var data = await AsconApi.SubscribeObjectAsync(new Guid(plan.SaveId));
            var activeUsersString = data.GetAttribute<string>("ActiveUsers");
            var users = (Deserialize<ActiveUser[]>(activeUsersString) ?? new ActiveUser[] { }).ToList();

            // Removes the current user and any entries with a default ResourceId in the same pass.
            // For example, [A, current, default] becomes [A]: the count drops from 3 to 1, so the
            // list is written.
            var updated = users.Where(user => user.ResourceId != ResourceCache.CurrentUserId
                                              && user.ResourceId != default(ResourceId)).ToList();

            // Compares counts so the object is edited only when an entry was actually removed.
            if (updated.Count != users.Count)
            {
                var str = Serialize(updated);
                var builder = AsconApi.EditObject(data);
                builder.SetAttribute("ActiveUsers", str);
                AsconApi.Apply(builder);
            }
        }

        /// <summary>
        /// Matches entries by ResourceId only. The list is changed in place, and the return value
        /// tells the caller whether a write is needed. An empty list always gets the new entry.
        /// </summary>
        private bool AddToListIfNotExists(List<ActiveUser> current, ActiveUser adding)
        {
            if (current.Any() && current.FirstOrDefault(x => x.ResourceId == adding.ResourceId) != null)
            {
                return false;
            }

            current.Add(adding);
            return true;
        }

        /// <summary>
        /// Compares the serialized text with the stored string and applies the edit only when they
        /// differ. The builder is created in either case.
        /// </summary>
        private async Task SaveActiveUsers(Plan plan, List<ActiveUser> activeUsers)
        {
            var data = await AsconApi.SubscribeObjectAsync(new Guid(plan.SaveId));
            var users = data.GetAttribute<string>("ActiveUsers");

            var builder = AsconApi.EditObject(data);
            var usersToStore = Serialize(activeUsers.Where(x => x.ResourceId != default(ResourceId)).ToArray());
            if (usersToStore != users)
            {
                builder.SetAttribute("ActiveUsers", usersToStore);
                AsconApi.Apply(builder);
            }
        }

        public List<ActiveUser> GetActiveUsersPlan(Plan plan)
        {
            throw new NotSupportedException();
        }

        public void AddActiveUser(Plan plan)
        {
            throw new NotSupportedException();
        }

        public void RemoveActiveUser(Plan plan, Transaction transaction)
        {
            throw new NotSupportedException();
        }

        public void RemoveActiveUser(Plan plan)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Checks the facade that the SYRELIN services use over a Pilot-ICE client: licence use, task
 * workflow states, object access rights and searches. Tests that need no configuration build it
 * over a bare PilotClient. The rest use PilotConfiguration or the full PilotServices, whose
 * CreateAsync also gets its facade from CreateFacade. The rights tests change the access table of
 * the folder named by FolderObjectsProc.ActualId and read it back through the facade.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using PilotHost;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    public class AsconApiFacadeTests
    {
        /// <summary>
        /// The facade over the given in-memory Pilot-ICE client, as the plug-in makes it over the client's services.
        /// </summary>
        internal static AsconApiFacade CreateFacade(PilotClient client)
        {
            return new AsconApiFacade(client.Repository, client.Modifier, client.DialogService, client.TaskModifier,
                client.LicenseManager, client.TabServiceProvider, client.SearchService, client.FileProvider);
        }

        [Fact]
        public async Task LicenceThatTheServerRefusesIsReportedAsNotFound()
        {
            var asconApi = CreateFacade(new PilotClient());
            // ConsumeLicense reports through a callback; the completion source turns that into a
            // task the test can await, and TrySetResult keeps a second call of the callback from
            // throwing.
            var status = new TaskCompletionSource<LicenseStatus>();

            asconApi.ConsumeLicense(s => status.TrySetResult(s));

            Assert.Equal(LicenseStatus.LicenseHasNotFound, await status.Task);
        }

        /// <summary>
        /// Uses the state machine from PilotConfiguration: assigned to inProgress is allowed only
        /// for the "&amp;responsible" role, and no transition leads back.
        /// </summary>
        [Fact]
        public void WorkflowLetsEachRoleMakeOnlyItsOwnMoves()
        {
            var asconApi = CreateFacade(new PilotConfiguration().Client);
            var assigned = asconApi.GetState(TaskState.Assigned);
            var inProgress = asconApi.GetState(TaskState.InProgress);

            Assert.Equal(TaskState.Completed, asconApi.GetState(asconApi.GetState(TaskState.Completed)));
            Assert.True(asconApi.CanTransitState(assigned, inProgress, "&responsible"));
            // With no role passed, the move that needs "&responsible" is refused.
            Assert.False(asconApi.CanTransitState(assigned, inProgress));
            Assert.False(asconApi.CanTransitState(inProgress, assigned, "&responsible"));
        }

        [Fact]
        public async Task ObjectRightsFollowItsAccessTable()
        {
            var services = await PilotServices.CreateAsync();
            var asconApi = services.AsconApi;
            var folderId = services.Get<FolderObjectsProc>().ActualId;
            var builder = asconApi.EditObject(await asconApi.SubscribeObjectAsync(folderId));
            // The View access level for the engineer's position is expected to read back as Read.
            builder.SetAccessRights(services.Engineer.MainPosition.Position, Ascon.Pilot.SDK.AccessLevel.View, DateTime.MaxValue, false);
            asconApi.Apply(builder);

            var rights = await asconApi.GetUserRightsForObjectAsync(new Id(folderId));

            // The department got full access when the folder was made; the engineer may only look.
            Assert.Equal(AccessLevel.ReadWrite, rights.Single(r => r.User.Name == "Design department").Access);
            Assert.Equal(AccessLevel.Read, rights.Single(r => r.User.Name == "Egor Engineer").Access);
        }

        [Fact]
        public async Task UnitWithNoAccessToAnObjectIsDenied()
        {
            var services = await PilotServices.CreateAsync();
            var asconApi = services.AsconApi;
            var folderId = services.Get<FolderObjectsProc>().ActualId;
            var builder = asconApi.EditObject(await asconApi.SubscribeObjectAsync(folderId));
            // The None access level is expected to read back as a Deny entry and not to drop the
            // engineer, since Single must find exactly one entry.
            builder.SetAccessRights(services.Engineer.MainPosition.Position, Ascon.Pilot.SDK.AccessLevel.None, DateTime.MaxValue, false);
            asconApi.Apply(builder);

            var rights = await asconApi.GetUserRightsForObjectAsync(new Id(folderId));

            Assert.Equal(AccessLevel.Deny, rights.Single(r => r.User.Name == "Egor Engineer").Access);
        }

        [Fact]
        public async Task SearchThatFailsFailsItsAwaitedResult()
        {
            var asconApi = CreateFacade(new PilotClient());

            var search = asconApi.SubscribeSearchResultAsync(new FailingSearch());

            // The five-second delay only bounds the wait: if the error never reached the returned
            // task, WhenAny would return the delay and the assertion would fail instead of the
            // test hanging.
            Assert.Same(search, await Task.WhenAny(search, Task.Delay(5000)));
            await Assert.ThrowsAsync<TimeoutException>(() => search);
        }

        /// <summary>
        /// Fails at once: Subscribe calls OnError before it returns and hands itself back as the
        /// subscription, whose Dispose does nothing.
        /// </summary>
        private class FailingSearch : IObservable<Ascon.Pilot.SDK.ISearchResult>, IDisposable
        {
            public IDisposable Subscribe(IObserver<Ascon.Pilot.SDK.ISearchResult> observer)
            {
                observer.OnError(new TimeoutException());
                return this;
            }

            public void Dispose()
            {
            }
        }
    }
}

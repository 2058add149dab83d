using System;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Helpers;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    public class AsyncTaskHelperTests
    {
        /// <summary>
        /// A step that fails while more items wait to start fails the whole run instead of being
        /// dropped.
        /// </summary>
        [Fact]
        public async Task ForEachReportsAStepThatFailedBeforeTheLastItemsStarted()
        {
            Task Step(int item, CancellationToken token)
            {
                return item == 1 ? Task.FromException(new InvalidOperationException("step 1")) : Task.CompletedTask;
            }

            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => new[] { 1, 2, 3 }.ForEach(1, Step, CancellationToken.None));
            Assert.Equal("step 1", error.Message);
        }
    }
}

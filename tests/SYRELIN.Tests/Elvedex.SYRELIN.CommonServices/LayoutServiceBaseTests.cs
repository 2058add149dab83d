/*
 * Exercises LayoutServiceBase through a subclass that keeps global layouts in memory, while local
 * layouts are written as ".rpmlayout" files under the user's application data folder. On Linux and
 * other Unix systems .NET takes that folder from XDG_CONFIG_HOME, so the constructor points the
 * variable at a new temporary folder and Dispose restores the old value and deletes the folder.
 * The tests cover creating, listing, applying and deleting a local layout, sending a global layout
 * to the service instead of a file, and refusing the default layout and overlong names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonServices.Services;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Layouts;
using Elvedex.SYRELIN.Data.Properties;
using Xunit;

namespace SYRELIN.Tests.CommonServices
{
    /// <summary>
    /// Runs alone: the user's application data folder is pointed at a temporary folder meanwhile.
    /// </summary>
    [CollectionDefinition(nameof(LayoutServiceBaseTests), DisableParallelization = true)]
    [Collection(nameof(LayoutServiceBaseTests))]
    public class LayoutServiceBaseTests : IDisposable
    {
        /// <summary>
        /// Global layouts live in the public Global list, so tests can see what the base class
        /// created or deleted; loading and updating do nothing.
        /// </summary>
        private sealed class LayoutService : LayoutServiceBase
        {
            public readonly List<Layout> Global = new List<Layout>();

            protected override Task<List<Layout>> GetGlobalLayoutsAsync(LayoutType layoutType)
            {
                // Filtering by type keeps, for example, a PlanList layout out of a Plan listing.
                return Task.FromResult(Global.Where(l => l.LayoutType == layoutType).ToList());
            }

            protected override Task LoadGlobalLayoutInfoAsync(Layout layout)
            {
                return Task.CompletedTask;
            }

            protected override Task<Layout> CreateGlobalLayoutAsync(LayoutType layoutType, string name)
            {
                // Each call makes a new Guid, so every created global layout has its own id.
                var layout = new Layout(new Id(Guid.NewGuid()), layoutType, name, DateTime.Now, DateTime.Now);
                Global.Add(layout);
                return Task.FromResult(layout);
            }

            protected override Task UpdateGlobalLayoutAsync(Layout layout)
            {
                return Task.CompletedTask;
            }

            protected override Task DeleteGlobalLayoutAsync(Layout layout)
            {
                Global.Remove(layout);
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so this initializer gives each test its own
        /// empty folder.
        /// </summary>
        private readonly string _appData = Directory.CreateTempSubdirectory("syrelin-appdata-").FullName;
        /// <summary>
        /// Read before the constructor overwrites it; it may be null, and passing null back in
        /// Dispose removes the variable.
        /// </summary>
        private readonly string _oldAppData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public LayoutServiceBaseTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldAppData);
            Directory.Delete(_appData, true);
        }

        /// <summary>
        /// Folder where the local layout files are expected, under the temporary folder.
        /// </summary>
        private string LayoutsFolder => Path.Combine(_appData, "Elvedex", "SYRELIN 5.0", "Layouts");

        [Fact]
        public async Task LocalLayoutIsCreatedListedAppliedAndDeleted()
        {
            var service = new LayoutService();
            // PlanSettings.Default is shared by the whole process, so the value is saved here and
            // put back in finally.
            bool shown = PlanSettings.Default.ShowCriticalPath;
            try
            {
                // A local layout stores the current settings, so this true value goes into the
                // file.
                PlanSettings.Default.ShowCriticalPath = true;
                await service.CreateLayoutAsync(LayoutType.Plan, "Сводка", true);
                Assert.True(File.Exists(Path.Combine(LayoutsFolder, "Сводка.rpmlayout")));

                List<Layout> layouts = await service.GetLayoutsAsync(LayoutType.Plan);
                // The default layout comes first in the list.
                Assert.True(layouts[0].IsDefault);
                Layout listed = layouts.Single(l => l.Name == "Сводка");
                Assert.True(listed.IsLocal);
                // A layout made for Plan must not appear when PlanList layouts are listed.
                Assert.DoesNotContain(await service.GetLayoutsAsync(LayoutType.PlanList), l => l.IsLocal);

                // Clearing the setting before applying shows that ApplyLayoutAsync restores it
                // from the saved layout.
                PlanSettings.Default.ShowCriticalPath = false;
                await service.ApplyLayoutAsync(listed);
                Assert.True(PlanSettings.Default.ShowCriticalPath);

                await service.DeleteLayoutAsync(listed);
                Assert.False(File.Exists(Path.Combine(LayoutsFolder, "Сводка.rpmlayout")));
                // After the delete, only the default layout remains for Plan.
                Assert.Single(await service.GetLayoutsAsync(LayoutType.Plan));
            }
            finally
            {
                PlanSettings.Default.ShowCriticalPath = shown;
            }
        }

        [Fact]
        public async Task GlobalLayoutGoesToTheServiceAndNotToAFile()
        {
            var service = new LayoutService();

            // Passing false creates a global layout, which goes through CreateGlobalLayoutAsync.
            Layout layout = await service.CreateLayoutAsync(LayoutType.PlanList, "Общая", false);

            Assert.Same(layout, service.Global.Single());
            Assert.True(layout.IsLoaded);
            // The folder may not exist at all; when it does, it must hold no file.
            Assert.False(Directory.Exists(LayoutsFolder) && Directory.EnumerateFiles(LayoutsFolder).Any());
            // The default layout is listed first, followed by the one global layout.
            Assert.Equal(new[] { true, false }, (await service.GetLayoutsAsync(LayoutType.PlanList)).Select(l => l.IsDefault));
        }

        [Fact]
        public async Task DefaultLayoutAndOverlongNamesAreRefused()
        {
            var service = new LayoutService();

            // The default layout can be neither updated nor deleted; both calls must throw
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.UpdateLayoutAsync(Layout.GetDefaultLayout(LayoutType.Plan)));
            await Assert.ThrowsAsync<InvalidOperationException>(() => service.DeleteLayoutAsync(Layout.GetDefaultLayout(LayoutType.Plan)));
            // A 161-character name must be refused with ArgumentOutOfRangeException, and the next
            // line checks that no file was written.
            await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => service.CreateLayoutAsync(LayoutType.Plan, new string('x', 161), true));
            Assert.False(Directory.Exists(LayoutsFolder) && Directory.EnumerateFiles(LayoutsFolder).Any());
        }
    }
}

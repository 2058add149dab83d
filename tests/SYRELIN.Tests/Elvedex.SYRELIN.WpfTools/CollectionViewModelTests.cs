/*
 * Exercises CollectionViewModel over a plain List<Part>. In the default mode, adds, removes and
 * item edits stay in the view models until SaveChanges writes them to the list, and
 * RollbackChanges drops them and restores the view. With true as the second constructor argument,
 * the same operations reach the list at once. PartViewModel stores Name through GetValue and
 * SetValue under the "Name" key, and after saving the value shows in Part.Name.
 */
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.WpfTools.Mvvm;
using Xunit;

namespace SYRELIN.Tests.WpfTools
{
    public class CollectionViewModelTests
    {
        public class Part
        {
            public string Name { get; set; }
        }

        public class PartViewModel : ItemViewModel<Part>
        {
            public string Name
            {
                // The string key is how the value is stored. The tests show it landing in
                // Part.Name.
                get { return GetValue<string>("Name"); }
                set { SetValue("Name", value); }
            }
        }

        [Fact]
        public void QueuedChangesReachTheListOnlyOnSave()
        {
            var list = new List<Part> { new Part { Name = "a" }, new Part { Name = "b" } };
            var viewModels = new CollectionViewModel<PartViewModel, Part>(list);

            // Trace: adding c gives [a, b, c], removing index 0 gives [b, c], and renaming index 0
            // edits b. The list stays [a, b] until the save, and then it reads [B, c].
            viewModels.Add(viewModels.GetViewModel(new Part { Name = "c" }));
            viewModels.RemoveAt(0);
            viewModels[0].Name = "B";

            Assert.Equal(new[] { "a", "b" }, list.Select(part => part.Name));
            viewModels.SaveChanges();
            Assert.Equal(new[] { "B", "c" }, list.Select(part => part.Name));
        }

        [Fact]
        public void RollbackDropsQueuedChangesAndDirectChangesGoStraightToTheList()
        {
            var list = new List<Part> { new Part { Name = "a" } };
            var queued = new CollectionViewModel<PartViewModel, Part>(list);
            queued[0].Name = "x";
            queued.RemoveAt(0);
            // Rollback drops both the rename and the removal, so the save that follows has nothing
            // to write.
            queued.RollbackChanges();
            queued.SaveChanges();
            Assert.Equal(new[] { "a" }, list.Select(part => part.Name));

            // This wraps the same list as the queued instance above, so edits through it are
            // visible in list right away.
            var direct = new CollectionViewModel<PartViewModel, Part>(list, true);
            direct[0].Name = "y";
            direct.Add(direct.GetViewModel(new Part()));
            Assert.Equal(2, list.Count);
            Assert.Equal("y", list[0].Name);
        }

        [Fact]
        public void ItemAddedAndRemovedBeforeSaveStaysOutAndRollbackRestoresTheView()
        {
            var list = new List<Part> { new Part { Name = "a" } };
            var viewModels = new CollectionViewModel<PartViewModel, Part>(list);
            var added = viewModels.GetViewModel(new Part { Name = "c" });
            viewModels.Add(added);
            // An item added and then removed before saving leaves nothing queued for the list.
            viewModels.Remove(added);
            viewModels.SaveChanges();
            Assert.Equal(new[] { "a" }, list.Select(part => part.Name));

            viewModels.Add(viewModels.GetViewModel(new Part { Name = "d" }));
            viewModels.RemoveAt(0);
            // Rolling back restores the view to the saved [a], with d gone and a back.
            viewModels.RollbackChanges();
            Assert.Equal(new[] { "a" }, viewModels.Select(viewModel => viewModel.Name));
        }
    }
}

/*
 * Covers CheckedResources: resources with check boxes, a FilterText and a three-state
 * IsAllChecked. The tests show that resources are sorted by name, that setting FilterText checks
 * exactly the names containing the text, ignoring case, and that IsAllChecked is true, false or
 * null when all, none or some resources are checked. Copy and SetState let a copy be edited and
 * its check states written back to the original.
 */
using System.Linq;
using Elvedex.SYRELIN.Controls.Models;
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.Controls
{
    public class CheckedResourcesTests
    {
        private static CheckedResources NewList()
        {
            // Names are given out of order, with ids 1 to 3, so the test can show that the list
            // sorts by name; true checks every resource.
            return new CheckedResources(new[] { "Bob", "Anna", "Joan" }
                .Select((name, i) => ResourceExtensions.GetFakeResource(new ResourceId(i + 1, ResourceRole.Resource), name, ResourceRole.Resource)), true);
        }

        private static string[] CheckedNames(CheckedResources list)
        {
            return list.Resources.Where(r => r.IsChecked).Select(r => r.Name).ToArray();
        }

        [Fact]
        public void FilterTextLeavesCheckedOnlyTheResourcesWhoseNameHoldsIt()
        {
            var list = NewList();

            Assert.Equal(new[] { "Anna", "Bob", "Joan" }, list.Resources.Select(r => r.Name));
            Assert.True(list.IsAllChecked);

            list.Resources.Single(r => r.Name == "Anna").IsChecked = false;
            // "AN" matches Anna and Joan in any case, so Anna is checked again and Bob is
            // unchecked: two of three are checked, which makes IsAllChecked null.
            list.FilterText = "AN";
            Assert.Equal(new[] { "Anna", "Joan" }, CheckedNames(list));
            Assert.Null(list.IsAllChecked);

            // No name contains "zzz", so every resource is unchecked.
            list.FilterText = "zzz";
            Assert.False(list.IsAllChecked);

            // An empty filter matches every name, so all three are checked again.
            list.FilterText = string.Empty;
            Assert.True(list.IsAllChecked);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NewListChecksEveryResourceOnlyWhenAskedTo(bool isAllChecked)
        {
            var list = new CheckedResources(new[] { "Bob", "Anna" }
                .Select((name, i) => ResourceExtensions.GetFakeResource(new ResourceId(i + 1, ResourceRole.Resource), name, ResourceRole.Resource)), isAllChecked);

            Assert.Equal(isAllChecked, list.IsAllChecked);
            Assert.Equal(string.Empty, list.FilterText);
        }

        [Fact]
        public void PopupEditsACopyThatSetStateWritesBack()
        {
            var original = NewList();
            original.Resources.Single(r => r.Name == "Bob").IsChecked = false;

            // The copy starts with the same check states but changes to it do not reach the
            // original.
            var copy = original.Copy();
            Assert.Equal(new[] { "Anna", "Joan" }, CheckedNames(copy));

            // Setting null on the copy unchecks everything, which reads back as false.
            copy.IsAllChecked = null;
            Assert.False(copy.IsAllChecked);
            Assert.Equal(new[] { "Anna", "Joan" }, CheckedNames(original));

            copy.Resources.Single(r => r.Name == "Joan").IsChecked = true;
            // SetState takes the copy's check states, so Joan is now the only one checked.
            original.SetState(copy);
            Assert.Equal(new[] { "Joan" }, CheckedNames(original));
        }
    }
}

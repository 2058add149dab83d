/*
 * Checks that AddRange into a sorted collection puts each item in its sorted place and raises one
 * change per item. "Мастер" goes in at index 1, after the existing item, then "Архитектор" goes in
 * at index 0.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Elvedex.SYRELIN.Common.Collections;
using Xunit;

namespace SYRELIN.Tests.Common
{
    public class SortedCancelableObservableCollectionTests
    {
        [Fact]
        public void RangeAddedToASortedCollectionKeepsItsOrder()
        {
            var roles = new SortedCancelableObservableCollection<string> { "Инженер" };
            var indexes = new List<int>();
            roles.CollectionChanged += (sender, args) => indexes.Add(args.NewStartingIndex);

            roles.AddRange(new[] { "Мастер", "Архитектор" });

            Assert.Equal(new[] { "Архитектор", "Инженер", "Мастер" }, roles);
            Assert.Equal(new[] { 1, 0 }, indexes);
        }
    }
}

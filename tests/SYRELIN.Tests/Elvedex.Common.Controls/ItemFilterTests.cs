/*
 * Checks the filtered data grid's column filters one predicate at a time, and the enum variant
 * list that a filter drop-down offers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Elvedex.Common.Controls.FilteredDataGrid;
using Elvedex.Common.Controls.FilteredDataGrid.Filter;
using Xunit;

namespace SYRELIN.Tests.CommonControls
{
    public class ItemFilterTests
    {
        /// <summary>
        /// Description gives a member its display text, and Browsable(false) keeps a member out of
        /// the variants.
        /// </summary>
        public enum State
        {
            [Description("Новый")]
            New,
            Done,
            [Browsable(false)]
            Hidden
        }

        [Fact]
        public void FiltersPassTheValuesTheColumnFilterWasSetFor()
        {
            // A null upper bound leaves the range open above. The lower bound is inclusive, so 2
            // passes, 1 fails, and a null value fails.
            var range = new DiapasonValueFilter<decimal>(2m, null);
            Assert.True(range.Predicate(2));
            Assert.True(range.Predicate(7.5m));
            Assert.False(range.Predicate(1));
            Assert.False(range.Predicate(null));

            // The upper bound is inclusive: 31 January passes and 1 February fails.
            var dates = new DiapasonValueFilter<DateTime>(null, new DateTime(2020, 1, 31));
            Assert.True(dates.Predicate(new DateTime(2020, 1, 31)));
            Assert.False(dates.Predicate(new DateTime(2020, 2, 1)));

            var text = new StringValueFilter("ab");
            // Matching ignores case, so "ab" is found inside "xABy".
            Assert.True(text.Predicate("xABy"));
            Assert.False(text.Predicate(null));

            Assert.True(new PositiveValueFilter(State.Done).Predicate(State.Done));
            Assert.False(new PositiveValueFilter(true).Predicate(false));
            Assert.True(new ListValueFilter(new object[] { "a", "b" }).Predicate("b"));
        }

        [Fact]
        public void EnumVariantsAreTheBrowsableValuesWithTheirDescriptionAndAllFirst()
        {
            var variants = CollectionFilterHelper.GetVariantsWithAll<State>();

            // The all entry comes first with a null key. Hidden is dropped, and Done, which has no
            // Description, shows its own name.
            Assert.Equal(new object[] { null, State.New, State.Done }, variants.Select(v => v.Key));
            Assert.Equal(new[] { "Все", "Новый", "Done" }, variants.Select(v => v.Value));
        }
    }
}

/*
 * Checks that GridViewSettings.Serialize and Deserialize keep each column filter's column name and
 * its selected values in order, and that serialized null reads back as null.
 */
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Controls;
using Xunit;

namespace SYRELIN.Tests.Controls
{
    public class GridViewSettingsTests
    {
        [Fact]
        public void ColumnFiltersSurviveTheSettingsText()
        {
            var settings = new GridViewSettings
            {
                FiltersSettings = new List<FilterSetting>
                {
                    new FilterSetting { ColumnUniqueName = "Name", SelectedDistinctValues = { "Anna", "Bob" } }
                }
            };

            var restored = GridViewSettings.Deserialize(GridViewSettings.Serialize(settings));

            var filter = restored.FiltersSettings.Single();
            Assert.Equal("Name", filter.ColumnUniqueName);
            // Compared as objects; the restored values must still equal the original strings.
            Assert.Equal(new object[] { "Anna", "Bob" }, filter.SelectedDistinctValues);
            Assert.Null(GridViewSettings.Deserialize(GridViewSettings.Serialize(null)));
        }
    }
}

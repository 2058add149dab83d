/*
 * Uses reflection to check that every public static string property of Resources yields non-empty
 * text, then spot-checks one Russian value.
 */
using System.Linq;
using System.Reflection;
using Ru.SYRELIN.Localization.Properties;
using Xunit;

namespace SYRELIN.Tests.RuSYRELINLocalization
{
    public class ResourcesTests
    {
        [Fact]
        public void EveryStringPropertyIsFoundInTheEmbeddedResources()
        {
            var missing = typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Where(p => p.PropertyType == typeof(string))
                .Where(p => string.IsNullOrEmpty((string)p.GetValue(null)))
                .Select(p => p.Name)
                .ToList();

            Assert.Empty(missing);
            Assert.Equal("Понедельник", Resources.Monday);
        }
    }
}

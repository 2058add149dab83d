/*
 * Serializes a small object to XML text and back, checking that elements are named after the
 * properties and that a string, an int and a list survive.
 */
using System.Collections.Generic;
using Elvedex.Common;
using Xunit;

namespace SYRELIN.Tests.ElvedexCommon
{
    public class DataSerializerTests
    {
        public class Sample
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public List<string> Items { get; set; }
        }

        [Fact]
        public void AnObjectGoesToXmlAndBackEqual()
        {
            // The Cyrillic name must appear literally as element content.
            var xml = DataSerializer.SerealizeData(new Sample { Name = "План", Count = 3, Items = new List<string> { "a", "b" } });
            Assert.Contains("<Name>План</Name>", xml);
            var back = DataSerializer.DeserializeData<Sample>(xml);
            Assert.Equal("План", back.Name);
            Assert.Equal(3, back.Count);
            Assert.Equal(new[] { "a", "b" }, back.Items);
        }
    }
}

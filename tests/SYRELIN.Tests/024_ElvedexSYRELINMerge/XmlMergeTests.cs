using System.Linq;
using System.Xml.Linq;
using Elvedex.SYRELIN.Merge;
using Xunit;

namespace SYRELIN.Tests.Merge
{
    public class XmlMergeTests
    {
        private static string Plan(params string[] works)
        {
            return "<plan guidid=\"p\"><items>" + string.Join("", works) + "</items></plan>";
        }

        private static string W(string guid, int order, string name, string parent = null)
        {
            return $"<w guidid=\"{guid}\" order=\"{order}\" level=\"{(parent == null ? 0 : 1)}\" name=\"{name}\"" +
                   (parent == null ? "" : $" parentid=\"{parent}\"") + " />";
        }

        private static XElement[] Works(string xml)
        {
            return XElement.Parse(xml).Element("items").Elements("w").ToArray();
        }

        [Fact]
        public void TwoConcurrentEditsBothStandInTheResult()
        {
            string source = Plan(W("a", 1, "Обмер"), W("b", 2, "Проект"));
            string server = Plan(W("a", 1, "Обмер здания"), W("b", 2, "Проект"));
            string current = Plan(W("a", 1, "Обмер"), W("b", 2, "Проект"), W("c", 3, "Смета"));

            XElement[] works = Works(new XmlMerge(source, current, server, "План").MergePlan());

            Assert.Equal(new[] { "a", "b", "c" }, works.Select(w => (string)w.Attribute("guidid")));
            Assert.Equal("Обмер здания", (string)works[0].Attribute("name"));
            Assert.Equal("Смета", (string)works[2].Attribute("name"));
            Assert.Equal(new[] { "1", "2", "3" }, works.Select(w => (string)w.Attribute("order")));
        }

        [Fact]
        public void ConflictingEditOfOneAttributeTakesTheClientValue()
        {
            string source = Plan(W("a", 1, "Обмер"));
            string server = Plan(W("a", 1, "Серверное имя"));
            string current = Plan(W("a", 1, "Клиентское имя"));

            XElement[] works = Works(new XmlMerge(source, current, server).MergePlan());

            Assert.Equal("Клиентское имя", (string)works.Single().Attribute("name"));
        }

        [Fact]
        public void DeletedWorkTakesItsSubworksAlong()
        {
            string source = Plan(W("a", 1, "Раздел"), W("a1", 2, "Подраздел", "a"), W("b", 3, "Проект"));
            string server = Plan(W("a", 1, "Раздел"), W("a1", 2, "Подраздел", "a"), W("b", 3, "Проект 2"));
            string current = Plan(W("b", 1, "Проект"));

            XElement[] works = Works(new XmlMerge(source, current, server).MergePlan());

            Assert.Equal("b", (string)works.Single().Attribute("guidid"));
            Assert.Equal("Проект 2", (string)works.Single().Attribute("name"));
            Assert.Equal("1", (string)works.Single().Attribute("order"));
        }

        [Fact]
        public void UnchangedServerCopyGivesTheClientCopyAsIs()
        {
            string source = Plan(W("a", 1, "Обмер"));
            string current = Plan(W("b", 1, "Другое"));

            Assert.Same(current, new XmlMerge(source, current, source).MergePlan());
        }

        [Fact]
        public void OrderTasksBySortOrderPutsWorksInOrderOfTheirNumbers()
        {
            string plan = Plan(W("b", 2, "Проект"), W("c", 10, "Смета"), W("a", 1, "Обмер"));

            XElement[] works = Works(XmlMerge.OrderTasksBySortOrder(plan));

            Assert.Equal(new[] { "a", "b", "c" }, works.Select(w => (string)w.Attribute("guidid")));
        }
    }
}

/*
 * Checks `XmlMerge`, a three-way merge of plan XML. The constructor takes the common base, the
 * client copy and the server copy, in that order. `Plan`, `W` and `T` build small plans whose
 * works are `w` elements under `items`, and `Works` and `Guids` read the merged works back in
 * document order. The cases cover concurrent and conflicting edits, deletions, an unchanged server
 * copy, edits to deleted tasks, moves between parents and sections present only on the client.
 */
using System.Linq;
using System.Xml.Linq;
using Elvedex.SYRELIN.Merge;
using Xunit;

namespace SYRELIN.Tests.Merge
{
    public class XmlMergeTests
    {
        /// <summary>
        /// Wraps the given works in the `plan` and `items` elements that `XmlMerge` reads.
        /// </summary>
        private static string Plan(params string[] works)
        {
            return "<plan guidid=\"p\"><items>" + string.Join("", works) + "</items></plan>";
        }

        /// <summary>
        /// A top-level work gets level 0 and no `parentid` attribute. A child gets level 1 and the
        /// parent's guid.
        /// </summary>
        private static string W(string guid, int order, string name, string parent = null)
        {
            return $"<w guidid=\"{guid}\" order=\"{order}\" level=\"{(parent == null ? 0 : 1)}\" name=\"{name}\"" +
                   (parent == null ? "" : $" parentid=\"{parent}\"") + " />";
        }

        /// <summary>
        /// Document order is kept, so the tests can assert the order that the merge produced.
        /// </summary>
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

            // The server renamed a while the client added c. Both changes survive, and the order
            // attributes run 1, 2, 3.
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

            // Both sides changed the same attribute from the same base, and the client's value
            // wins.
            XElement[] works = Works(new XmlMerge(source, current, server).MergePlan());

            Assert.Equal("Клиентское имя", (string)works.Single().Attribute("name"));
        }

        [Fact]
        public void DeletedWorkTakesItsSubworksAlong()
        {
            string source = Plan(W("a", 1, "Раздел"), W("a1", 2, "Подраздел", "a"), W("b", 3, "Проект"));
            string server = Plan(W("a", 1, "Раздел"), W("a1", 2, "Подраздел", "a"), W("b", 3, "Проект 2"));
            string current = Plan(W("b", 1, "Проект"));

            // The client dropped a together with its child a1, and the server renamed b. Only b
            // remains, with the server's name, and its order is renumbered from 3 to 1.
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

            // When the server copy equals the base, the very string passed as the client copy is
            // returned.
            Assert.Same(current, new XmlMerge(source, current, source).MergePlan());
        }

        // A task as the program writes it: top-level tasks carry an empty parent id.
        private static string T(string guid, int order, string name, string parent = "", string more = "", string inner = "")
        {
            // Unlike `W`, always writes `parentid`, empty for top-level tasks, and writes a
            // closing tag so rights or other children can sit inside the task.
            return $"<w guidid=\"{guid}\" order=\"{order}\" level=\"{(parent == "" ? 0 : 1)}\" name=\"{name}\" parentid=\"{parent}\"{more}>{inner}</w>";
        }

        private static string[] Guids(string xml)
        {
            return Works(xml).Select(w => (string)w.Attribute("guidid")).ToArray();
        }

        [Fact]
        public void EditOfARightInATaskDeletedOnTheServerIsSkipped()
        {
            // The client changed attribute a of a right from 1 to 2 inside task a, which the
            // server deleted. The edit is dropped and does not bring task a back.
            string source = Plan(T("a", 1, "Обмер", inner: "<ur guidid=\"r\" uid=\"u\" a=\"1\" />"), T("b", 2, "Проект"));
            string server = Plan(T("b", 1, "Проект"));
            string current = Plan(T("a", 1, "Обмер", inner: "<ur guidid=\"r\" uid=\"u\" a=\"2\" />"), T("b", 2, "Проект"));

            Assert.Equal(new[] { "b" }, Guids(new XmlMerge(source, current, server).MergePlan()));
        }

        [Fact]
        public void ReparentOfATaskDeletedOnTheServerDoesNotStopTheNextOne()
        {
            string source = Plan(T("a", 1, "А"), T("b", 2, "Б"), T("c", 3, "В"), T("d", 4, "Г"));
            string server = Plan(T("a", 1, "А"), T("b", 2, "Б"), T("d", 3, "Г"));
            // The client moved c under a and d under b, and the server deleted c. Failing to move
            // c does not stop d from being moved.
            string current = Plan(T("a", 1, "А"), T("c", 2, "В", "a"), T("b", 3, "Б"), T("d", 4, "Г", "b"));

            XElement d = Works(new XmlMerge(source, current, server).MergePlan()).Single(w => (string)w.Attribute("guidid") == "d");

            Assert.Equal("b", (string)d.Attribute("parentid"));
        }

        [Fact]
        public void TaskMovedUnderANewParentKeepsTheClientPlaceAmongItsChildren()
        {
            string source = Plan(T("p", 1, "Раздел"), T("c1", 2, "Первый", "p"), T("c2", 3, "Второй", "p"), T("x", 4, "Новый"));
            string server = Plan(T("p", 1, "Раздел 2"), T("c1", 2, "Первый", "p"), T("c2", 3, "Второй", "p"), T("x", 4, "Новый"));
            // The client dropped c1 and moved x under p in its place, while the server renamed p.
            // In the result x stands before c2, as on the client.
            string current = Plan(T("p", 1, "Раздел"), T("x", 2, "Новый", "p"), T("c2", 3, "Второй", "p"));

            Assert.Equal(new[] { "p", "x", "c2" }, Guids(new XmlMerge(source, current, server).MergePlan()));
        }

        [Fact]
        public void OutdentedTaskStaysAfterItsFormerParentInsteadOfGoingToTheFront()
        {
            string source = Plan(T("a", 1, "А"), T("a1", 2, "А1", "a"), T("b", 3, "Б"), T("c", 4, "В"));
            string server = Plan(T("a", 1, "А"), T("a1", 2, "А1", "a"), T("b", 3, "Б"), T("c", 4, "В 2"));
            // The client moved a1 out to the top level and put it last, while the server renamed
            // c. a1 ends after c, not at the front of the plan.
            string current = Plan(T("a", 1, "А"), T("b", 2, "Б"), T("c", 3, "В"), T("a1", 4, "А1"));

            Assert.Equal(new[] { "a", "b", "c", "a1" }, Guids(new XmlMerge(source, current, server).MergePlan()));
        }

        /// <summary>
        /// Each row gives a section and its item element. Only the client copy has the section, and
        /// the test checks that it is merged in.
        /// </summary>
        [Theory]
        [InlineData("payments", "payment")]
        [InlineData("acceptanceCertificates", "ac")]
        [InlineData("bps", "bp")]
        [InlineData("customfields", "fieldname")]
        public void FirstItemOfASectionThatTheServerLacksIsMergedIn(string group, string item)
        {
            string source = Plan(T("a", 1, "Обмер"));
            string server = Plan(T("a", 1, "Обмер здания"));
            // Puts the section just before the closing `plan` tag of the client copy.
            string current = Plan(T("a", 1, "Обмер")).Replace("</plan>", $"<{group}><{item} guidid=\"g\" sum=\"10\" /></{group}></plan>");

            XElement merged = XElement.Parse(new XmlMerge(source, current, server).MergePlan());

            Assert.Equal("g", (string)merged.Element(group).Element(item).Attribute("guidid"));
            // The server's edit to the work still applies alongside the new section.
            Assert.Equal("Обмер здания", (string)merged.Element("items").Element("w").Attribute("name"));
        }

        [Fact]
        public void OrderTasksBySortOrderPutsWorksInOrderOfTheirNumbers()
        {
            // The sort is by number: 10 goes after 2, where a string sort would put "10" before
            // "2".
            string plan = Plan(W("b", 2, "Проект"), W("c", 10, "Смета"), W("a", 1, "Обмер"));

            XElement[] works = Works(XmlMerge.OrderTasksBySortOrder(plan));

            Assert.Equal(new[] { "a", "b", "c" }, works.Select(w => (string)w.Attribute("guidid")));
        }
    }
}

/*
 * Checks how Converter imports old-format exports: it recognises them, rewrites them into the
 * current form with a lower-case "plan" element, returns the save id, and refuses an export with
 * no plan. MS Project XML is recognised by its root element. OldExport holds two tasks, the second
 * naming the first as predecessor by its old TaskID, and rights that use "role#number" resource
 * ids. The converted plan element is read with XmlSerializer to show that it loads as a Plan.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.Data
{
    public class ConverterTests
    {
        /// <summary>
        /// Fixed GUID texts, so the predecessor can be compared with a known value.
        /// </summary>
        private const string First = "11111111-1111-1111-1111-111111111111";
        private const string Second = "22222222-2222-2222-2222-222222222222";

        /// <summary>
        /// The old root Export wraps a capitalised Plan and a Comment; "1#7" is resource 7 in the
        /// Resource role, as checked below.
        /// </summary>
        private static readonly string OldExport =
            "<Export><Plan>" +
            "<SaveId>15</SaveId><ProjectName>Склад</ProjectName><AutorId>1#5</AutorId>" +
            "<TaskItems>" +
            "<Task><GuidId>" + First + "</GuidId><TaskID>3</TaskID><TaskName>Фундамент</TaskName><SortOrder>1</SortOrder>" +
            "<UserRights><Right><User><ResourceId>1#7</ResourceId></User><DefaultAccess>Read</DefaultAccess><Access>ReadWrite</Access><MaxAccess>ReadWrite</MaxAccess></Right></UserRights></Task>" +
            "<Task><GuidId>" + Second + "</GuidId><TaskID>5</TaskID><TaskName>Стены</TaskName><SortOrder>2</SortOrder><PredecessorIndices>3</PredecessorIndices></Task>" +
            "</TaskItems>" +
            "<UserRights><Right><User><ResourceId>1#5</ResourceId></User><DefaultAccess>Deny</DefaultAccess><Access>Full</Access><MaxAccess>ReadWrite</MaxAccess></Right></UserRights>" +
            "</Plan><Comment>с сервера</Comment></Export>";

        [Fact]
        public void OldExportIsConvertedIntoAPlanThatLoads()
        {
            Assert.True(Converter.IsOldVersion(OldExport, true));
            Assert.False(Converter.IsMsProjectPlan(OldExport));

            // The save id is returned apart from the text; here it is the "15" from SaveId.
            string converted = Converter.ConvertImportPlan(OldExport, out string saveId);

            Assert.Equal("15", saveId);
            var root = XElement.Parse(converted);
            // The converted root keeps its children in order: the plan, now lower case, and then
            // the Comment.
            Assert.Equal(new[] { "plan", "Comment" }, root.Elements().Select(e => e.Name.LocalName));
            // The result must no longer be detected as old format.
            Assert.False(Converter.IsOldVersion(converted, true));

            // Reading only the plan element with a plain XmlSerializer shows that it has the
            // current Plan XML shape.
            var plan = (Plan)new XmlSerializer(typeof(Plan)).Deserialize(new StringReader(root.Element("plan").ToString()));
            Assert.Equal("15", plan.SaveId);
            Assert.Equal(new[] { "Фундамент", "Стены" }, plan.TaskItems.Select(w => w.TaskName));
            // Предшественник по старому TaskID заменён его GuidId.
            Assert.Equal(First, plan.TaskItems[1].PredecessorGuids);

            var taskRight = plan.TaskItems[0].UserRights.Single();
            Assert.Equal(new ResourceId(7, ResourceRole.Resource), taskRight.UserId);
            Assert.Equal(AccessLevel.ReadWrite, taskRight.Access);
            Assert.Equal(AccessLevel.Read, taskRight.DefaultAccess);
            // Неизвестный уровень "Full" становится -1, то есть доступ не задан.
            var planRight = plan.UserRights.Single();
            Assert.Null(planRight.Access);
            // With no explicit access, the default Deny decides.
            Assert.Equal(AccessLevel.Deny, planRight.GetRealAccess());
        }

        [Fact]
        public void OldExportWithALowerCasePlanElementIsConverted()
        {
            // The old format is still recognised when the plan element is already lower case.
            string oldExport = OldExport.Replace("<Plan>", "<plan>").Replace("</Plan>", "</plan>");
            Assert.True(Converter.IsOldVersion(oldExport, true));

            string converted = Converter.ConvertImportPlan(oldExport, out string saveId);

            Assert.Equal("15", saveId);
            Assert.Equal(new[] { "plan", "Comment" }, XElement.Parse(converted).Elements().Select(e => e.Name.LocalName));
            Assert.False(Converter.IsOldVersion(converted, true));
        }

        [Fact]
        public void ExportWithoutAPlanIsRefused()
        {
            // An export with no plan is not taken as old format, and converting it throws an
            // Exception with exactly this message.
            const string notAPlan = "<Export><Calendar /><Comment>пусто</Comment></Export>";

            Assert.False(Converter.IsOldVersion(notAPlan, true));
            var error = Assert.Throws<Exception>(() => Converter.ConvertImportPlan(notAPlan, out _));
            Assert.Equal("Plan conversion error", error.Message);
        }

        [Fact]
        public void MsProjectFileIsRecognisedByItsRoot()
        {
            // A root named Project in the MS Project namespace is recognised; a plan root is not.
            Assert.True(Converter.IsMsProjectPlan("<Project xmlns=\"http://schemas.microsoft.com/project\"><Name>x</Name></Project>"));
            Assert.False(Converter.IsMsProjectPlan("<plan saveid=\"1\" />"));
        }
    }
}

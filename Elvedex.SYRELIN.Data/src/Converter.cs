/*
 * Converts an older XML plan, in which plan fields are child elements, into a compact form in
 * which they become short attributes on a "plan" element with "items", "urps" and "cal" children.
 * IsOldVersion detects the older form by a SaveId child element. ConvertImportPlan wraps
 * ConvertPlan for import documents, where the plan is one child of a larger root, and swaps the
 * converted plan in place of the old one. ConvertPlan maps header fields through
 * ConvertPlanAttributes, tasks through GetNewTaskItems and its per-task helpers, plan rights
 * through GetNewUserRightsPlan, and copies the calendar. All members are static and share no
 * state; each call parses its own input string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Elvedex.SYRELIN.Data
{
    /// <summary>
    /// Конвертер планов импорта и экспорта
    /// </summary>
    public class Converter
    {
        /// <summary>
        /// Проверить, требуется ли конвертация плана на основании его старой версии
        /// </summary>
        public static bool IsOldVersion(String oldPlanXml, bool isImport)
        {
            // Throws an XmlException if the string is not well-formed XML, so callers must pass a
            // complete document.
            var oldPlanElement = XElement.Parse(oldPlanXml);

            // An export document is the plan itself, so the SaveId element is looked for directly
            // under the root. In the converted form SaveId is an attribute ("saveid") rather than
            // an element, which is why its presence as an element marks the older format.
            if (!isImport)
            {
                return oldPlanElement.Elements("SaveId").FirstOrDefault() != null;
            }

            // For import, the plan is a child of the root whose name matches "plan" in any letter
            // case. Name.ToString() includes a namespace in braces when there is one, so a
            // namespaced plan element would not match here.
            var plan = oldPlanElement.Elements().FirstOrDefault(e => e.Name.ToString().ToLower() == "plan");
            return plan != null && plan.Elements("SaveId").FirstOrDefault() != null;
        }

        /// <summary>
        /// Проверить, является ли план планом из MsProject
        /// </summary>
        public static bool IsMsProjectPlan(String planXml)
        {
            // Only the root element's local name is checked, ignoring letter case and namespace,
            // so a root named "Project" or "PROJECT" also counts.
            var planElement = XElement.Parse(planXml);
            planElement.Elements();
            return planElement.Name.LocalName.ToLower() == "project";
        }

        /// <summary>
        /// Конвертация старого формата Plan в CDATA новый (для импорта)
        /// </summary>
        public static String ConvertImportPlan(String oldPlanData, out String saveId)
        {
            // The input is parsed twice. This copy becomes the output container, while ConvertPlan
            // parses its own copy to read from.
            var oldPlan = XElement.Parse(oldPlanData);
            // ConvertPlan throws before the removal below if the root has no plan child, so First
            // on the next line always finds one here.
            var newPlan = ConvertPlan(oldPlanData, true, out saveId);
            // The old plan is removed before the new one is inserted. The same case-insensitive
            // match is used, so the new "plan" element added next cannot be taken for the old one.
            oldPlan.Elements().First(e => e.Name.ToString().ToLower() == "plan").Remove();
            // The converted plan becomes the first child, whatever position the old plan had among
            // its siblings.
            oldPlan.AddFirst(newPlan);
            // The result is written without indentation, so no whitespace text is added between
            // elements.
            return oldPlan.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Конвертация старого формата XmlPlan в новый
        /// </summary>
        public static XElement ConvertPlan(String oldPlanData, bool isImport, out String saveId)
        {
            var doc = XElement.Parse(oldPlanData);
            // With isImport the plan is looked up as a child of the root, matched as in
            // IsOldVersion. Otherwise the root itself is the plan.
            var oldPlan = isImport ? doc.Elements().FirstOrDefault(e => e.Name.ToString().ToLower() == "plan") : doc;
            if (oldPlan == null)
            {
                throw new Exception("Plan conversion error");
            }

            // Конвертация заголовка
            var newPlan = new XElement("plan");
            var saveIdElement = oldPlan.Elements("SaveId").FirstOrDefault();
            // "-1" is returned through saveId when the plan has no SaveId element. The element's
            // value is also written as the "saveid" attribute by ConvertPlanAttributes.
            saveId = saveIdElement == null ? "-1" : saveIdElement.Value;

            // Header attributes are set before any child is added, so in the output they come
            // first, followed by items, urps and cal in that fixed order, whatever the source
            // order was.
            ConvertPlanAttributes(newPlan, oldPlan);

            // TaskItems
            var taskItems = oldPlan.Element("TaskItems");
            if (taskItems != null)
            {
                // GetNewTaskItems receives the whole sibling sequence, because each task's
                // predecessors are resolved against the other tasks in it.
                newPlan.Add(GetNewTaskItems(taskItems.Elements()));
            }

            // UserRightsPlan
            var userRights = oldPlan.Element("UserRights");
            if (userRights != null)
            {
                newPlan.Add(GetNewUserRightsPlan(userRights.Elements()));
            }

            // calendar
            var calendar = oldPlan.Element("Calendar");
            if (calendar != null)
            {
                // Only the calendar's attributes and child elements are carried into "cal". Text
                // placed directly inside Calendar is not copied.
                var newCalendar = new XElement("cal", calendar.Attributes(), calendar.Elements());
                // The root's namespace declarations are copied onto the new plan only when a
                // calendar exists. This keeps prefixes used inside the copied calendar content
                // declared on an ancestor.
                foreach (var item in doc.Attributes().Where(a => a.IsNamespaceDeclaration))
                {
                    newPlan.Add(item);
                }
                newPlan.Add(newCalendar);
            }

            return newPlan;
        }

        /// <summary>
        /// Конвертация из формата MsProject в формат SYRELIN
        /// </summary>
        public static String ConvertMsProjectPlan(String planData, out String saveId)
        {
            saveId = "00";

            return "00";
        }

        private static void ConvertPlanAttributes(XElement newPlan, XElement oldPlan)
        {
            // Every child except TaskItems and UserRights is scanned. Children not listed in the
            // switch, such as Calendar, fall through without effect.
            var children = oldPlan.Elements().ToList();
            foreach (var element in children.Where(e => e.Name != "TaskItems" && e.Name != "UserRights"))
            {
                // Matching is by local name and is case-sensitive. If an element name repeats,
                // SetAttributeValue overwrites the attribute, so the last occurrence wins.
                switch (element.Name.LocalName)
                {
                    case "SaveId":
                        newPlan.SetAttributeValue("saveid", element.Value);
                        break;
                    case "PlannedCost":
                        newPlan.SetAttributeValue("plannedcost", element.Value);
                        break;
                    case "ProjectName":
                        newPlan.SetAttributeValue("name", element.Value);
                        break;
                    case "ProjectStartTime":
                        newPlan.SetAttributeValue("st", element.Value);
                        break;
                    case "ProjectEndTime":
                        newPlan.SetAttributeValue("et", element.Value);
                        break;
                    case "AutorId":
                        newPlan.SetAttributeValue("aid", element.Value);
                        break;
                    case "CreateDate":
                        newPlan.SetAttributeValue("cd", element.Value);
                        break;
                    case "ProjectId":
                        newPlan.SetAttributeValue("id", element.Value);
                        break;
                    case "IsFinish":
                        newPlan.SetAttributeValue("isf", element.Value);
                        break;
                    case "IsDisableAddTask":
                        newPlan.SetAttributeValue("idat", element.Value);
                        break;
                    case "IsApproved":
                        newPlan.SetAttributeValue("ia", element.Value);
                        break;
                    case "IsReserveResource":
                        newPlan.SetAttributeValue("irr", element.Value);
                        break;
                    case "ResponsibleId":
                        newPlan.SetAttributeValue("rid", element.Value);
                        break;
                }
            }
        }

        private static XElement GetNewTaskItems(IEnumerable<XElement> elements)
        {
            // Each old task element becomes one "w" element, in source order. Every field is
            // copied as text without reformatting, except the predecessor list, which is remapped.
            var items = new XElement("items");
            foreach (var element in elements)
            {
                // GuidId is read without a null check, so every task must have a GuidId child or a
                // NullReferenceException is thrown.
                var task = new XElement("w");

                // guidid
                task.SetAttributeValue("guidid", element.Element("GuidId").Value);

                // tid
                if (element.Element("TaskID") != null)
                {
                    task.SetAttributeValue("tid", element.Element("TaskID").Value);
                }

                // spid
                if (element.Element("SubPlanId") != null)
                {
                    task.SetAttributeValue("spid", element.Element("SubPlanId").Value);
                }

                // name
                if (element.Element("TaskName") != null)
                {
                    task.SetAttributeValue("name", element.Element("TaskName").Value);
                }

                // isexp
                if (element.Element("IsExpanded") != null)
                {
                    task.SetAttributeValue("isexp", element.Element("IsExpanded").Value);
                }

                // predind
                if (element.Element("PredecessorIndices") != null)
                {
                    // Predecessors are stored as a comma-separated list of old TaskID values. Each
                    // non-empty entry is replaced with the GuidId of the sibling task that has
                    // that TaskID. For example, "3,5" becomes the GuidIds of the tasks whose
                    // TaskID is 3 and 5.
                    var list = element.Element("PredecessorIndices").Value.Split(new char[] {','}).ToList();
                    if (list.Count > 0)
                    {
                        for (var i = 0; i < list.Count; i++)
                        {
                            var oldValue = list[i];
                            if (!string.IsNullOrEmpty(oldValue))
                            {
                                // Each lookup scans all sibling tasks again. If no task has the
                                // referenced TaskID, First throws an InvalidOperationException and
                                // the whole conversion fails.
                                var taskTo = elements.First(e => e.Element("TaskID") != null && e.Element("TaskID").Value == oldValue);
                                var newValue = taskTo.Element("GuidId").Value;
                                list[i] = newValue;
                            }
                        }
                    }

                    // Empty entries are kept in the list, but GetStringFromList drops those that
                    // come before the first non-empty item.
                    task.SetAttributeValue("predind", GetStringFromList(list));
                }

                // parentid
                if (element.Element("ParentTaskId") != null && element.Element("ParentTaskId").Value != "0")
                {
                    // A parent id of "0" means the task has no parent, so the attribute is
                    // omitted. Other values are copied unchanged and, unlike predecessors, are not
                    // remapped to GuidIds.
                    task.SetAttributeValue("parentid", element.Element("ParentTaskId").Value);
                }

                // level
                if (element.Element("IndentLevel") != null)
                {
                    task.SetAttributeValue("level", element.Element("IndentLevel").Value);
                }

                // st
                if (element.Element("StartTime") != null)
                {
                    task.SetAttributeValue("st", element.Element("StartTime").Value);
                }

                // effort
                if (element.Element("Effort") != null)
                {
                    task.SetAttributeValue("effort", element.Element("Effort").Value);
                }

                // pst
                if (element.Element("PreferredStartTime") != null)
                {
                    task.SetAttributeValue("pst", element.Element("PreferredStartTime").Value);
                }

                // order
                if (element.Element("SortOrder") != null)
                {
                    task.SetAttributeValue("order", element.Element("SortOrder").Value);
                }

                // description
                if (element.Element("Description") != null)
                {
                    task.SetAttributeValue("description", element.Element("Description").Value);
                }

                // percent
                if (element.Element("ComplitePercent") != null)
                {
                    task.SetAttributeValue("percent", element.Element("ComplitePercent").Value);
                }

                // res
                if (element.Element("Resources") != null)
                {
                    task.SetAttributeValue("res", element.Element("Resources").Value);
                }

                // inicid
                if (element.Element("Iniciator") != null && element.Element("Iniciator").Element("ResourceId") != null && !String.IsNullOrEmpty(element.Element("Iniciator").Element("ResourceId").Value))
                {
                    // The initiator is reduced to its ResourceId, and the attribute is set only
                    // when that id is present and non-empty.
                    task.SetAttributeValue("inicid", element.Element("Iniciator").Element("ResourceId").Value);
                }

                // author
                if (element.Element("Author") != null)
                {
                    task.SetAttributeValue("author", element.Element("Author").Value);
                }

                // aid
                if (element.Element("AuthorId") != null)
                {
                    task.SetAttributeValue("aid", element.Element("AuthorId").Value);
                }

                // otid
                if (element.Element("OuterTaskId") != null)
                {
                    task.SetAttributeValue("otid", element.Element("OuterTaskId").Value);
                }

                // ottpid
                if (element.Element("OuterTaskToPlanningId") != null)
                {
                    task.SetAttributeValue("ottpid", element.Element("OuterTaskToPlanningId").Value);
                }

                // rst
                if (element.Element("RealStartTime") != null)
                {
                    task.SetAttributeValue("rst", element.Element("RealStartTime").Value);
                }

                // red
                if (element.Element("RealEndTime") != null)
                {
                    task.SetAttributeValue("red", element.Element("RealEndTime").Value);
                }

                // prevst
                if (element.Element("PreviousStartTime") != null)
                {
                    task.SetAttributeValue("prevst", element.Element("PreviousStartTime").Value);
                }

                // preved
                if (element.Element("PreviousEndTime") != null)
                {
                    task.SetAttributeValue("preved", element.Element("PreviousEndTime").Value);
                }

                // effticks
                if (element.Element("RealEffortsTicks") != null)
                {
                    task.SetAttributeValue("effticks", element.Element("RealEffortsTicks").Value);
                }

                // durticks
                if (element.Element("DurationTicks") != null)
                {
                    task.SetAttributeValue("durticks", element.Element("DurationTicks").Value);
                }

                // istbfc
                if (element.Element("IsStartTimeBlockedForCorrection") != null)
                {
                    task.SetAttributeValue("istbfc", element.Element("IsStartTimeBlockedForCorrection").Value);
                }

                // ietbfc
                if (element.Element("IsEndTimeBlockedForCorrection") != null)
                {
                    task.SetAttributeValue("ietbfc", element.Element("IsEndTimeBlockedForCorrection").Value);
                }

                // fixstate
                if (element.Element("FixState") != null)
                {
                    task.SetAttributeValue("fixstate", element.Element("FixState").Value);
                }

                // UserRightsTask
                var userRights = element.Elements("UserRights").FirstOrDefault();
                // Only the first UserRights, AttachedDocuments and SubtotalsLog child of a task is
                // converted. Its entries are added directly under "w" in this order: rights,
                // documents, subtotals.
                if (userRights != null)
                {
                    var userRightsNewElements = GetNewUserRightsWork(userRights.Elements());
                    foreach (var urEl in userRightsNewElements)
                    {
                        task.Add(urEl);
                    }
                }

                // AttachedDocuments
                var attachedDocs = element.Elements("AttachedDocuments").FirstOrDefault();
                if (attachedDocs != null)
                {
                    var docsNewElements = GetAttachedDocumentsWork(attachedDocs.Elements());
                    foreach (var doc in docsNewElements)
                    {
                        task.Add(doc);
                    }
                }

                // Subtotals
                var subtotals = element.Elements("SubtotalsLog").FirstOrDefault();
                if (subtotals != null)
                {
                    var logNewElements = GetSubtotalsLogWork(subtotals.Elements());
                    foreach (var subtotal in logNewElements)
                    {
                        task.Add(subtotal);
                    }
                }

                // The task is added to "items" only after all of its attributes and children are
                // set, so a field that throws midway leaves no partial task in the output.
                items.Add(task);
            }
            return items;
        }

        private static IEnumerable<object> GetSubtotalsLogWork(IEnumerable<XElement> elements)
        {
            // Every subtotal gets a new random guidid, so converting the same plan twice gives
            // different ids. Date, ComplitePercent and SpendedEffortsInHours must be present in
            // each entry or a NullReferenceException is thrown.
            var list = new List<XElement>();
            foreach (var element in elements)
            {
                var attachDoc = new XElement("subtotal");

                // guidid
                attachDoc.SetAttributeValue("guidid", Guid.NewGuid().ToString());

                // date
                attachDoc.SetAttributeValue("date", element.Element("Date").Value);

                // percent
                attachDoc.SetAttributeValue("percent", element.Element("ComplitePercent").Value);

                // efforts
                attachDoc.SetAttributeValue("efforts", element.Element("SpendedEffortsInHours").Value);

                list.Add(attachDoc);
            }

            return list;
        }

        private static IEnumerable<object> GetAttachedDocumentsWork(IEnumerable<XElement> elements)
        {
            // As with subtotals, every attached document gets a fresh guidid and requires its Id,
            // Name and Type children.
            var list = new List<XElement>();
            foreach (var element in elements)
            {
                var attachDoc = new XElement("attachdoc");

                // guidid
                attachDoc.SetAttributeValue("guidid", Guid.NewGuid().ToString());

                // id
                attachDoc.SetAttributeValue("id", element.Element("Id").Value);

                // name
                attachDoc.SetAttributeValue("name", element.Element("Name").Value);

                // type
                attachDoc.SetAttributeValue("type", element.Element("Type").Value);

                list.Add(attachDoc);
            }

            return list;
        }

        private static IEnumerable<XElement> GetNewUserRightsWork(IEnumerable<XElement> elements)
        {
            // Task-level rights are returned as separate "ur" elements that the caller adds
            // straight under the task. The three access levels are converted to integers through
            // GetAccess.
            var list = new List<XElement>();
            foreach (var element in elements)
            {
                var userRight = new XElement("ur");

                // guidid
                userRight.SetAttributeValue("guidid", Guid.NewGuid().ToString());

                // uid
                userRight.SetAttributeValue("uid", element.Element("User").Element("ResourceId").Value);

                // da
                userRight.SetAttributeValue("da", GetAccess(element.Element("DefaultAccess").Value));

                // a
                userRight.SetAttributeValue("a", GetAccess(element.Element("Access").Value));

                // ma
                userRight.SetAttributeValue("ma", GetAccess(element.Element("MaxAccess").Value));

                list.Add(userRight);
            }

            return list;
        }


        private static XElement GetNewUserRightsPlan(IEnumerable<XElement> elements)
        {
            // Plan-level rights use the same field mapping as task-level rights but are wrapped in
            // a single "urps" container of "urp" elements. Each entry needs a User element with a
            // ResourceId child and all three access elements.
            var userRightsPlan = new XElement("urps");
            foreach (var element in elements)
            {
                var userRight = new XElement("urp");

                // guidid
                userRight.SetAttributeValue("guidid", Guid.NewGuid().ToString());

                // uid
                userRight.SetAttributeValue("uid", element.Element("User").Element("ResourceId").Value);

                // da
                userRight.SetAttributeValue("da", GetAccess(element.Element("DefaultAccess").Value));

                // a
                userRight.SetAttributeValue("a", GetAccess(element.Element("Access").Value));

                // ma
                userRight.SetAttributeValue("ma", GetAccess(element.Element("MaxAccess").Value));

                userRightsPlan.Add(userRight);
            }

            return userRightsPlan;
        }

        private static int GetAccess(String value)
        {
            // Matching is exact and case-sensitive. For example, "Read" gives 1, while "read", an
            // empty string or any other text gives -1.
            switch (value)
            {
                case "Deny":
                    return 0;
                case "Read":
                    return 1;
                case "ReadWrite":
                    return 2;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Сортирует коллекцию
        /// </summary>
        public static List<XElement> GetSortedTasks(IEnumerable<XElement> data)
        {
            // SortOrder is parsed as an integer, so a task without SortOrder throws a
            // NullReferenceException, and a non-numeric value throws a FormatException. OrderBy is
            // stable, so tasks with equal order keep their input order.
            return data.OrderBy(e => Convert.ToInt32(e.Element("SortOrder").Value)).ToList();
        }

        private static String GetStringFromList(IEnumerable<String> list)
        {
            // A comma is added before an item only when the result so far is non-empty. For
            // example, ["a","","b"] gives "a,,b", but ["","a"] gives "a" because the leading empty
            // item leaves the result empty. An empty list gives an empty string.
            var result = string.Empty;
            foreach (var item in list)
            {
                if (!string.IsNullOrEmpty(result))
                {
                    result += ",";
                }

                result += item;
            }

            return result;
        }
    }
}

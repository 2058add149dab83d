using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Data
{
    public static class Helper
    {
        /// <summary>
        /// Дата для XML-атрибута: null gives null, so the attribute is left out.
        /// </summary>
        public static string GetDateTime(DateTime? dateTime)
        {
            return dateTime == null ? null : XmlConvert.ToString(dateTime.Value, XmlDateTimeSerializationMode.RoundtripKind);
        }

        /// <summary>
        /// Reads back what <see cref="GetDateTime"/> writes; an absent or empty value gives null.
        /// </summary>
        public static DateTime? SetDateTime(string value)
        {
            return string.IsNullOrEmpty(value) ? (DateTime?)null : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
        }

        /// <summary>
        /// Разворачивает задачи плана в иерархию: each task's saved parent id is resolved to the
        /// task with that GuidId, or with that TaskId in plans converted from the old format, and
        /// ParentTask/ChildTasks are linked. A parent id that matches no task leaves the task on top.
        /// </summary>
        public static void DeployPlansTasks(this Plan plan)
        {
            foreach (var task in plan.TaskItems)
            {
                task.ChildTasks = new List<Work>();
            }

            foreach (var task in plan.TaskItems)
            {
                var parentId = task.SavedParentTaskId;
                if (string.IsNullOrEmpty(parentId))
                {
                    continue;
                }

                var parent = plan.TaskItems.FirstOrDefault(t => t.GuidId.ToString() == parentId)
                             ?? plan.TaskItems.FirstOrDefault(t => t.TaskId.ToString() == parentId);
                if (parent != null && parent != task)
                {
                    task.ParentTask = parent;
                    parent.ChildTasks.Add(task);
                }
            }
        }

        /// <summary>
        /// Готовит план к сохранению, the reverse of <see cref="DeployPlansTasks"/>: each task's saved
        /// parent id is taken from its ParentTask, so the id written and the one read back agree.
        /// </summary>
        public static void PreparePlanForSave(Plan plan)
        {
            foreach (var task in plan.TaskItems)
            {
                task.SavedParentTaskId = task.ParentTaskId;
            }
        }

        /// <summary>
        /// Удаляет из текста символы, недопустимые в XML 1.0; valid surrogate pairs are kept.
        /// </summary>
        public static string CleanInvalidXmlChars(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var result = new StringBuilder(text.Length);
            for (var i = 0; i < text.Length; i++)
            {
                if (XmlConvert.IsXmlChar(text[i]))
                {
                    result.Append(text[i]);
                }
                else if (i + 1 < text.Length && XmlConvert.IsXmlSurrogatePair(text[i + 1], text[i]))
                {
                    result.Append(text[i]).Append(text[i + 1]);
                    i++;
                }
            }

            return result.ToString();
        }
    }
}

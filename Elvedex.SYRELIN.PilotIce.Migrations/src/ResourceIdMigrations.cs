/*
 * Converts numeric ids stored in plan attributes, the schedule XML and the work dictionary XML
 * into a "role#number" string, then writes back only what changed. MigrateAsync stores the facade
 * in a static field that every other method reads, then handles plans, schedule and work
 * dictionary in that order. Plans flow through GetOldPlansAsync, OldToNewPlansConverter and
 * SaveNewPlansAsync. Each XML helper parses a string, edits it and returns new text, so the
 * helpers are chained one pass after another. Values that already hold the separator read as 0
 * through TryGetLong and are left alone, so a rerun does not convert them twice.
 */
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

namespace Elvedex.SYRELIN.PilotIce.Migrations.Migrations
{
    /// <summary>
    /// Plan values as read before conversion: ids as numbers, works XML as stored.
    /// </summary>
    internal class OldPlan
    {
        public string SaveId { get; set; }

        public long? InitiatorId { get; set; }

        public long? ResponsibleId { get; set; }

        public string WorksXml { get; set; }
    }

    /// <summary>
    /// Plan values to write back; a null or empty member means that attribute is not saved.
    /// </summary>
    internal class NewPlan
    {
        public string SaveId { get; set; }

        public string InitiatorId { get; set; }

        public string ResponsibleId { get; set; }

        public string WorksXml { get; set; }
    }

    public static class ResourceIdMigrations
    {
        /// <summary>
        /// Joins the role number and the id; its presence in a value marks the value as already
        /// converted.
        /// </summary>
        public static readonly string Separator = "#";

        private static IAsconApiFacade _asconApi;

        public const int DefValue = 10000;

        /// <summary>
        /// Null, empty strings and strings holding the separator give 0, which callers treat as
        /// nothing to convert; other values go to Convert.ToInt64, which throws for non-numeric
        /// text.
        /// </summary>
        public static long TryGetLong(object obj)
        {
            if (obj == null) return 0;
            if (obj is string s && string.IsNullOrEmpty(s)) return 0;
            if (obj is string sObj && sObj.Contains(Separator)) return 0;
            return Convert.ToInt64(obj);
        }

        /// <summary>
        /// Missing id attributes become 0 through TryGetLong, so the OldPlan ids are not null when
        /// built here.
        /// </summary>
        private static async Task<List<OldPlan>> GetOldPlansAsync()
        {
            var planIds = await AsconApiHelper.GetAllPlanIdsAsync(_asconApi);
            var plans = await AsconApiHelper.GetAllObjectsAsync(planIds, _asconApi);

            return plans
                .Select(planObject =>
                    new OldPlan
                    {
                        SaveId = planObject.Id.ToString(),
                        InitiatorId = TryGetLong(planObject.GetAttribute<object>("InitiatorId")),
                        ResponsibleId = TryGetLong(planObject.GetAttribute<object>("ResponsibleId")),
                        WorksXml = planObject.GetAttribute<string>("Xml")
                    })
                .ToList();
        }

        /// <summary>
        /// Ids below 10000 get the Department role number, others the Resource role number with
        /// 10000 subtracted: 42 gives Department's number + "#42", and 10042 gives Resource's
        /// number + "#42".
        /// </summary>
        private static string IntToResourceIdFormatConverter(long? resourceId)
        {
            if (!resourceId.HasValue) return null;
            if (resourceId == 0) return string.Empty;

            if (resourceId < 10000)
            {
                return (int)ResourceRole.Department + Separator + resourceId;
            }

            return (int)ResourceRole.Resource + Separator + (resourceId - 10000);
        }

        /// <summary>
        /// Only inner text that parses to a positive number is rewritten, so empty, zero and
        /// already converted values stay as they are.
        /// </summary>
        private static string XmlTagResourceIdsConverter(string xml, List<string> tagNames)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            foreach (var el in tagNames)
            {
                var tags = doc.GetElementsByTagName(el);
                for (int i = 0; i < tags.Count; i++)
                {
                    long value = TryGetLong(tags[i].InnerText);
                    if (value > 0)
                    {
                        tags[i].InnerText = IntToResourceIdFormatConverter(value);
                    }
                }
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// Изменение значений атрибутов в XML
        /// </summary>
        /// <param name="xml">XML для изменения</param>
        /// <param name="tagName">Наименование узла в XML</param>
        /// <param name="tagAttributes">Список изменяемых атрибутов</param>
        private static string ChangeXmlAttributes(string xml, string tagName, Dictionary<string, string> tagAttributes)
        {
            // Only attributes already present on an element are overwritten; missing ones are not
            // created.
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);

            var tags = xmlDocument.GetElementsByTagName(tagName);
            for (var i = 0; i < tags.Count; i++)
            {
                foreach (var key in tagAttributes.Keys)
                {
                    var attributes = tags[i].Attributes;
                    if (attributes?[key] != null)
                    {
                        attributes[key].Value = tagAttributes[key];
                    }
                }
            }

            return xmlDocument.OuterXml;
        }

        /// <summary>
        /// Добавление атрибутов в XML если их нет.
        /// </summary>
        /// <param name="xml">XML для изменения</param>
        /// <param name="tagName">Наименование узла в XML</param>
        /// <param name="tagAttributes">Список добавляемых атрибутов</param>
        private static string IncludeXmlAttributes(string xml, string tagName, Dictionary<string, string> tagAttributes)

        {
            // Existing attributes keep their values and only absent keys are appended, so a
            // repeated call adds nothing.
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);

            var tags = xmlDocument.GetElementsByTagName(tagName);
            for (var i = 0; i < tags.Count; i++)
            {
                foreach (var key in tagAttributes.Keys)
                {
                    if (tags[i].Attributes?[key] == null)
                    {
                        var newAttr = xmlDocument.CreateAttribute(key);
                        newAttr.Value = tagAttributes[key];
                        tags[i].Attributes?.Append(newAttr);
                    }
                }
            }

            return xmlDocument.OuterXml;
        }

        /// <summary>
        /// Добавление узла в XML если его нет
        /// </summary>
        /// <param name="xml">XML для изменения</param>
        /// <param name="parentTagName">Родительский узел</param>
        /// <param name="includedTagName">Добавляемый узел</param>
        /// <param name="value">Значение узла</param>
        private static string IncludeNodeInXml(string xml, string parentTagName, string includedTagName, string value)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xml);

            // Only direct children are checked, by local name, and a missing one is prepended;
            // calling this for "Id" and then "InPool" leaves InPool before Id when both were
            // absent.
            var tags = xmlDocument.GetElementsByTagName(parentTagName);
            for (var i = 0; i < tags.Count; i++)
            {
                var exists = false;
                for (var j = 0; j < tags[i].ChildNodes.Count; j++)
                {
                    if (tags[i].ChildNodes[j].LocalName == includedTagName)
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    var newElement = xmlDocument.CreateElement(includedTagName);
                    newElement.InnerText = value;
                    tags[i].PrependChild(newElement);
                }
            }

            return xmlDocument.OuterXml;
        }

        /// <summary>
        /// Each listed attribute is split by TryGetUsage into id and bracketed range, and a
        /// positive id is replaced by its converted form with the range appended after a space.
        /// Example: "30 % [a;b]" gives key "30 ", which Int64 parsing accepts despite the trailing
        /// space, so the result is Department's number + "#30 [a;b]"; the percent sign is not kept.
        /// </summary>
        private static string XmlAttributesResourceIdsConverter(string xml, string tagName, List<string> tagAttributes)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            var tags = doc.GetElementsByTagName(tagName);
            for (var i = 0; i < tags.Count; i++)
            {
                foreach (var t in tagAttributes)
                {
                    var attributes = tags[i].Attributes;
                    if (attributes?[t] == null) continue;
                    // A "0" becomes empty and then stays empty, because TryGetLong returns 0 for
                    // it.
                    if (attributes[t].Value == "0")
                    {
                        attributes[t].Value = string.Empty;
                    }
                    var dic = TryGetUsage(attributes[t].Value);
                    var value = TryGetLong(dic.FirstOrDefault().Key);
                    if (value > 0)
                    {
                        attributes[t].Value = IntToResourceIdFormatConverter(value);
                        if (!string.IsNullOrEmpty(dic.FirstOrDefault().Value))
                        {
                            attributes[t].Value += $" {dic.FirstOrDefault().Value}";
                        }
                    }
                }
            }
            return doc.OuterXml;
        }

        /// <summary>
        /// Парсим значение атрибута TaskWorker
        /// </summary>
        /// <param name="input">Входная строка</param>
        /// <remarks>Возможные варианты вх. строки:
        /// 3 - float
        /// 80
        /// 100 %
        /// 180 [2013-06-02 00:50:00;2013-06-02 16:25:00]
        /// 30 % [2013-06-02 00:15:00;2013-06-02 00:45:00]
        /// 10 % [2013-06-03 18:00:00]
        /// </remarks>
        /// <returns>[key] - id ресурса</returns>
        private static Dictionary<string, string> TryGetUsage(string input)
        {
            var dic = new Dictionary<string, string>();
            string left = input;
            string right = string.Empty;
            // Without "%" or a bracketed range the whole input is taken as the id.
            if (input.Contains("%") || input.Contains("["))
            {
                // The greedy pattern takes everything from the first "[" to the last "]" as one
                // match.
                var matches = Regex.Matches(input, @"(\[.*\])");
                right = matches.Count > 0 ? matches[0].Value : string.Empty;
                // Removing " " + right needs a space before the bracket; "100 %" leaves "100 "
                // with a trailing space.
                left = left.Replace(" " + right, string.Empty).Replace("%", string.Empty);
            }
            // Only one key is ever added, which is why callers read it with FirstOrDefault.
            dic.Add(left, right);
            return dic;
        }

        /// <summary>
        /// The attribute passes run first, then the ResourceId element pass, then the xsi:type int
        /// markers are dropped, since the converted ids are no longer integers.
        /// </summary>
        private static NewPlan OldToNewPlanConverter(OldPlan oldPlan)
        {
            var worksXml = string.Empty;
            if (!string.IsNullOrEmpty(oldPlan.WorksXml))
            {
                worksXml = XmlAttributesResourceIdsConverter(oldPlan.WorksXml, "w", new List<string> { "inicid", "aid", "res" });
                worksXml = XmlAttributesResourceIdsConverter(worksXml, "ur", new List<string> { "uid" });
                worksXml = XmlAttributesResourceIdsConverter(worksXml, "urp", new List<string> { "uid" });
                worksXml = XmlAttributesResourceIdsConverter(worksXml, "ActiveUser", new List<string> { "ui" });
                worksXml = XmlAttributesResourceIdsConverter(worksXml, "bp", new List<string> { "aid" });
                worksXml = XmlTagResourceIdsConverter(worksXml, new List<string> { "ResourceId" });
                worksXml = worksXml.Replace(" xsi:type=\"xsd:int\"", "");
            }
            // Unchanged XML becomes null so no "Xml" attribute is written for that plan.
            if (oldPlan.WorksXml == worksXml) worksXml = null;
            return new NewPlan
            {
                SaveId = oldPlan.SaveId,
                InitiatorId = IntToResourceIdFormatConverter(oldPlan.InitiatorId),
                ResponsibleId = IntToResourceIdFormatConverter(oldPlan.ResponsibleId),
                WorksXml = worksXml
            };
        }

        private static List<NewPlan> OldToNewPlansConverter(List<OldPlan> plans)
        {
            return plans.Select(OldToNewPlanConverter).ToList();
        }

        /// <summary>
        /// The save is called only when at least one value is non-empty; SaveId is parsed with new
        /// Guid, so it must hold a Guid string.
        /// </summary>
        private static async Task SaveNewPlansAsync(List<NewPlan> newPlans)
        {
            foreach (var plan in newPlans)
            {
                var dic = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(plan.InitiatorId)) dic.Add("InitiatorId", plan.InitiatorId);
                if (!string.IsNullOrEmpty(plan.ResponsibleId)) dic.Add("ResponsibleId", plan.ResponsibleId);
                if (!string.IsNullOrEmpty(plan.WorksXml)) dic.Add("Xml", plan.WorksXml);
                if (dic.Count > 0) await AsconApiHelper.SaveStringAttributeValueAsync(new Guid(plan.SaveId), dic, _asconApi);
            }
        }

        private static async Task MigratePlansAsync()
        {
            var oldPlans = await GetOldPlansAsync();
            var newPlans = OldToNewPlansConverter(oldPlans);
            await SaveNewPlansAsync(newPlans);
        }

        /// <summary>
        /// ResourceId and ChiefId elements are converted, then each ResourceShedule gets an Id of
        /// Guid.Empty and InPool "true" if absent; the write happens only when the text changed.
        /// </summary>
        private static async Task MigrateScheduleAsync()
        {
            var oldScheduleXml = await AsconApiHelper.GetShedulesXmlAsync(_asconApi);
            if (string.IsNullOrEmpty(oldScheduleXml)) return;
            var newXML = XmlTagResourceIdsConverter(oldScheduleXml, new List<string> { "ResourceId", "ChiefId" });
            newXML = IncludeNodeInXml(newXML, "ResourceShedule", "Id", Guid.Empty.ToString());
            newXML = IncludeNodeInXml(newXML, "ResourceShedule", "InPool", "true");
            if (oldScheduleXml != newXML)
            {
                await AsconApiHelper.SetShedulesXmlAsync(newXML, _asconApi);
            }
        }

        private static async Task MigrateWorkDictionaryAsync()
        {
            var oldXml = await AsconApiHelper.GetWorkDictionaryXmlAsync(_asconApi);
            if (string.IsNullOrEmpty(oldXml)) return;
            // AuthorId and ExecutorId elements and UserRight uid attributes are converted; the
            // save happens only when the text changed.
            var newXml = XmlTagResourceIdsConverter(oldXml, new List<string> { "AuthorId", "ExecutorId" });
            newXml = XmlAttributesResourceIdsConverter(newXml,"UserRight", new List<string>{ "uid" });
            if (oldXml != newXml)
            {
                await AsconApiHelper.SetWorkDictionaryXmlAsync(newXml, _asconApi);
            }
        }

        public static async Task MigrateAsync(IAsconApiFacade asconApi)
        {
            // Set before any step runs, since all of them read _asconApi; the steps run one after
            // another, and an exception in one stops the later ones.
            _asconApi = asconApi;
            await MigratePlansAsync();
            await MigrateScheduleAsync();
            await MigrateWorkDictionaryAsync();
        }
    }
}

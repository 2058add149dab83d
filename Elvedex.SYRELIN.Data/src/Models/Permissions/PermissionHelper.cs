/*
 * Strips finance and custom field data from plans, project XML and report values when the user's
 * permission does not allow them. Export paths check read rights and import paths check edit
 * rights, so a ReadOnly finance permission keeps values on export but zeroes them on import, while
 * Deny zeroes both. The plan methods change the object passed in and return that same object; the
 * XML methods parse the text, overwrite the listed elements and return new XML text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.Data.Models.Shedule;


namespace Elvedex.SYRELIN.Data.Models.Permissions
{
    public static class PermissionHelper
    {
        /// <summary>
        /// Element names whose text is set to "0" in project XML when finance access is denied;
        /// each name is matched wherever it appears in the document.
        /// </summary>
        private static readonly Dictionary<string, string> _financeProjectTags = new Dictionary<string, string>
        {
            {"DefaultStandardRate", "0"},
            {"DefaultOvertimeRate", "0"},
            {"StandardRate", "0"},
            {"OvertimeRate", "0"},
            {"FixedCost", "0"},
            {"Cost", "0"},
            {"OvertimeCost", "0"},
            {"ActualCost", "0"},
            {"ActualOvertimeCost", "0"},
            {"RemainingCost", "0"},
            {"RemainingOvertimeCost", "0"},
            {"CostPerUse", "0"}
        };

        public static string SetFinancePermissionForProjectExport(FinancePermission permission, string xml)
        {
            // When finances may be read the input string is returned untouched; otherwise it is
            // parsed and written back out with every listed element's text set to "0".
            if (!permission.CanReadFinances)
                return SetXmlTagsValue(xml, _financeProjectTags);

            return xml;
        }

        public static string SetFinancePermissionForProjectImport(FinancePermission permission, string xml)
        {
            // Keyed on edit rights, so with ReadOnly the imported XML still has all finance
            // elements zeroed.
            if (!permission.CanEditFinances)
                return SetXmlTagsValue(xml, _financeProjectTags);

            return xml;
        }

        public static SerializablePlan SetFinancePermissionForExport(FinancePermission permission, SerializablePlan plan)
        {
            // planData is the same reference as plan, so the zeroing below changes the caller's
            // plan; a null plan comes back as null when finances cannot be read.
            var planData = plan;

            if (permission.CanReadFinances) return planData;

            //Ставки ресурсов
            if (planData?.Plan?.Calendar?.ResourceShedules?.Count > 0)
            {
                // Every resource schedule's wage rate is set to 0; the loop is skipped when the
                // plan, calendar or schedule list is missing or empty.
                foreach (var planCalendar in planData.Plan.Calendar.ResourceShedules)
                {
                    planCalendar.WageRate = 0;
                }
            }

            //Стоимость составляющих плана
            if (planData?.PlanInfo != null)
            {
                planData.PlanInfo.PlannedCost = 0;
            }

            //Зачистка платежей
            if (planData?.Plan != null)
            {
                // Payments and acceptance certificates are replaced with new empty lists rather
                // than cleared, so any other holder of the old lists still sees their items.
                planData.Plan.Payments = new List<Payment>();
                planData.Plan.AcceptanceCertificates = new List<AcceptanceCertificate>();
            }
            return planData;
        }

        public static SerializablePlan SetFinancePermissionForImport(FinancePermission permission, SerializablePlan plan)
        {
            var planData = plan;

            // Same zeroing as the export path, but skipped only when finances may be edited.
            if (permission.CanEditFinances) return planData;


            //Ставки ресурсов
            if (planData?.Plan?.Calendar?.ResourceShedules?.Count > 0)
            {
                foreach (var planCalendar in planData.Plan.Calendar.ResourceShedules)
                {
                    planCalendar.WageRate = 0;
                }
            }

            //Стоимость составляющих плана
            if (planData?.PlanInfo != null)
            {
                planData.PlanInfo.PlannedCost = 0;
            }

            //Зачистка платежей
            if (planData?.Plan != null)
            {
                planData.Plan.Payments = new List<Payment>();
                planData.Plan.AcceptanceCertificates = new List<AcceptanceCertificate>();
            }
            return planData;
        }

        /// <summary>
        /// Only the custom field collections are replaced; the rest of the plan is left as is.
        /// Keyed on edit rights, as the finance import is.
        /// </summary>
        public static SerializablePlan SetCustomFieldPermissionForImport(CustomFieldsPermission permission,
            SerializablePlan plan)
        {
            // When editing is denied plan must not be null, because its properties are assigned
            // directly.
            if (permission.CanEditCustomFields)
                return plan;

            plan.CustomFieldDescriptions = new List<PlanCustomField>();
            plan.CustomFields = new List<BaseCustomField>();

            return plan;
        }

        private static string SetXmlAttributesValue(string xml, string tagName, Dictionary<string, string> attributes)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xml);
            var list = xmlDocument.GetElementsByTagName(tagName);
            for (var i = 0; i < list.Count; i++)
            {
                foreach (var key in attributes.Keys)
                {
                    var xmlAttributeCollection = list[i].Attributes;
                    var xmlAttribute = xmlAttributeCollection?[key];
                    if (xmlAttribute != null)
                        xmlAttribute.Value = attributes[key];
                }
            }

            return xmlDocument.OuterXml;
        }

        /// <summary>
        /// Loads the whole text with XmlDocument, with XmlResolver cleared so no external resources
        /// are fetched while loading. For each tag name it replaces the text of every element of
        /// that name. Malformed text makes LoadXml throw XmlException.
        /// </summary>
        private static string SetXmlTagsValue(string xml, Dictionary<string, string> tags)
        {
            var xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xml);
            foreach (var key in tags.Keys)
            {
                var list = xmlDocument.GetElementsByTagName(key);
                for (var i = 0; i < list.Count; i++)
                {
                    // Setting InnerText replaces all child nodes of the element, so nested
                    // elements under a matched name are removed too; for example,
                    // <Cost>12.5</Cost> becomes <Cost>0</Cost>.
                    list[i].InnerText = tags[key];
                }
            }

            return xmlDocument.OuterXml;
        }

        /// <summary>
        /// Zeroes the named report values in place and returns the same dictionary. An array value
        /// of any element type becomes a new double array of the same length, all zeros, and a
        /// double becomes 0. Other values and absent keys are left alone. Nothing changes when
        /// finances may be read.
        /// </summary>
        public static Dictionary<string, object> CheckReportDictionaryOnFinancePermission(FinancePermission permission,
            Dictionary<string, object> dictionary, List<string> keys)
        {
            var newDictionary = dictionary;
            if (permission.CanReadFinances) return newDictionary;
            foreach (var key in keys)
            {
                if (newDictionary.ContainsKey(key))
                {
                    var array = newDictionary[key] as Array;
                    if (array != null)
                        newDictionary[key] = new double[array.Length];
                    else if (newDictionary[key] is double)
                        newDictionary[key] = 0d;
                }
            }
            return newDictionary;
        }
    }
}

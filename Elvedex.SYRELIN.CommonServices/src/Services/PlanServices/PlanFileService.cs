/*
 * Reads and writes whole plans as XML files and extracts plan summary info from plan XML. Reading
 * strips invalid XML characters, converts data in an older format, then deserializes it. Writing
 * serializes the plan and overwrites the file, turning any exception into a handled error and a
 * false result.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Elvedex.Common;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.CommonServices.Services.PlanServices
{
    public class PlanFileService : IPlanFileService
    {

        public SerializablePlan GetPlanFromFile(string path)
        {
            // A missing file yields null rather than an exception.
            if (!File.Exists(path))
                return null;
            string data = Data.Helper.CleanInvalidXmlChars(File.ReadAllText(path));
            if (Data.Converter.IsOldVersion(data, true))
            {
                string anotherProject;
                // The other project name reported by the conversion is discarded.
                data = Data.Converter.ConvertImportPlan(data, out anotherProject);
            }
            return DataSerializer.DeserializeData<SerializablePlan>(data);
        }

        public bool SavePlanToFile(string path, SerializablePlan plan)
        {
            try
            {
                using (var sw = new StreamWriter(path, false))
                {
                    string data = DataSerializer.SerealizeData(plan);
                    sw.Write(data);
                }
                return true;
            }
            catch (Exception e)
            {
                // Only the original message reaches ErrorHandler, and the caller gets false.
                ErrorHandler.HandleError(new ApplicationException(e.Message));
                return false;
            }
        }

        public PlanInfo GetPlanInfoFromXml(string planData)
        {
            XElement planElement = XElement.Parse(planData);
            XElement planInfoElement = planElement.Element("PlanInfo");
            // Newer XML holds a PlanInfo child, and older XML holds a plan element read by
            // PlanInfo.FromPlanXElement. With neither element present, InvalidDataException is
            // thrown.
            if (planInfoElement == null)
            {
                XElement planElementOld = planElement.Element("plan");
                if (planElementOld == null)
                {
                    throw new InvalidDataException(ResourceHelper.PlanToProject(Resources.NotFoundElementOfPlan, Resources.NotFoundElementOfPlanNetwork));
                }
                return PlanInfo.FromPlanXElement(planElementOld);
            }

            return DataSerializer.DeserializeData<PlanInfo>(planInfoElement.ToString());
        }
    }
}

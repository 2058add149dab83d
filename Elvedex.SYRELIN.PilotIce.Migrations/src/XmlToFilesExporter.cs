/*
 * Moves the "Xml" string attribute of the schedule, global resource pool and work dictionary
 * objects, and of every plan, into a file named "XmlFile" on the same object, then clears the
 * attribute. MigrateAsync sets the static facade and handles those three objects before the plans.
 * ExportAttributeToFile works in two passes: it first writes a file for every object with a
 * non-blank attribute, then reloads each object and clears the attribute only when the stored file
 * text equals it.
 */
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.PilotIce.Migrations.Migrations
{
    public static class XmlToFilesExporter
    {
        private static IAsconApiFacade _asconApi;

        public static async Task MigrateAsync(IAsconApiFacade asconApi)
        {
            _asconApi = asconApi;
            await UpdateRootObjectsXml();
            await UpdatePlansXml();
        }

        private static async Task UpdatePlansXml()
        {
            MigrationLogger.Default.Info("Start: Получение id всех планов");
            var planIds = await GetPlanIdsAsync();
            MigrationLogger.Default.Info("End: Получение id всех планов");
            MigrationLogger.Default.Info("Start: Перенос xml всех планов");
            await ExportAttributeToFile(planIds, "Xml", "XmlFile");
            MigrationLogger.Default.Info("End: Перенос xml всех планов");
        }

        private static async Task UpdateRootObjectsXml()
        {
            MigrationLogger.Default.Info("Start: Получение id корневых объектов");
            var gop = new GlobalObjectsProc(_asconApi);
            // InitContainersAsync fills the container ids and must finish before SchedulesId,
            // GlobalResourcePoolId and WorkDictId are read.
            foreach (IGlobalObjectProcessor g in new IGlobalObjectProcessor[]{gop})
                await g.InitContainersAsync(false);
            MigrationLogger.Default.Info("End: Получение id корневых объектов");
            MigrationLogger.Default.Info("Start: Перенос xml всех объектов");
            await ExportAttributeToFile(new[]{gop.SchedulesId, gop.GlobalResourcePoolId,gop.WorkDictId}, "Xml", "XmlFile");
            MigrationLogger.Default.Info("End: Перенос xml всех объектов");
        }

        private static async Task<List<Guid>> GetPlanIdsAsync()
        {
            return (await AsconApiHelper.GetAllPlanIdsAsync(_asconApi)).Select(x => x.Value).ToList();
        }

        private static async Task ExportAttributeToFile(IEnumerable<Guid> objectIds, string attributeName, string fileName)
        {
            // The ids are materialized once so both passes walk the same list.
            var guids = objectIds.ToList();
            foreach (var objectId in guids)
            {
                var obj = await _asconApi.SubscribeObjectAsync(objectId, false);
                var attr = obj.GetAttribute<string>(attributeName);

                if (!string.IsNullOrWhiteSpace(attr))
                {
                    var ob = _asconApi.EditObject(obj);
                    ob.UpdateFile(fileName, attr);
                    _asconApi.Apply(ob);
                }
            }

            foreach (var objectId in guids)
            {
                // Each object is subscribed again so the comparison reads the file just applied.
                var obj = await _asconApi.SubscribeObjectAsync(objectId, false);
                var attr = obj.GetAttribute<string>(attributeName);

                if (!string.IsNullOrWhiteSpace(attr))
                {
                    var fileText = obj.GetFile(_asconApi, fileName, true);

                    if (attr == fileText)
                    {
                        var ob = _asconApi.EditObject(obj);
                        ob.SetAttribute(attributeName, string.Empty);
                        _asconApi.Apply(ob);
                        continue;
                    }
                    // A mismatch throws and stops the export; objects earlier in the list are
                    // already cleared, while the rest keep their attribute along with the written
                    // file.
                    throw new Exception($@"Данные файла '{fileName}' и атрибута '{attributeName}' не совпадают (Object id: {objectId}).");
                }
            }
        }
    }
}

using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.CommonServices.Services.PlanServices;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Резервные копии открытых планов: файл плана (как при экспорте) в папке данных пользователя,
    /// отдельно для каждой базы данных. Копия остаётся, если редактор закрылся без сохранения, и
    /// из неё план восстанавливается при следующем открытии.
    /// </summary>
    public class PlanBackupManager
    {
        private const string BackupsFolderName = "Backups";
        private const string BackupExtension = ".syrelin";

        private Timer _backupTimer;

        /// <summary>
        /// Есть ли резервная копия плана в текущей базе данных.
        /// </summary>
        public static bool Exists(string saveId, IDataBaseService dataBaseService)
        {
            return File.Exists(GetBackupPath(saveId, dataBaseService));
        }

        /// <summary>
        /// Читает план из резервной копии и готовит его так же, как план из хранилища; копия,
        /// которую не удалось прочитать, даёт null.
        /// </summary>
        public static async Task<Plan> RestorePlanAsync(IPlanService planService, IDataBaseService dataBaseService, string saveId)
        {
            try
            {
                Plan plan = new PlanFileService().GetPlanFromFile(GetBackupPath(saveId, dataBaseService))?.Plan;
                if (plan == null)
                {
                    return null;
                }

                await planService.ProcessAfrerLoadingPlanAsync(plan);

                return plan;
            }
            catch (Exception ex)
            {
                FileLogger.Log("PlanBackupManager - " + ex.Message, saveId);

                return null;
            }
        }

        public static void DeleteBackup(string saveId, IDataBaseService dataBaseService)
        {
            string path = GetBackupPath(saveId, dataBaseService);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Останавливает резервное копирование; уже записанная копия остаётся.
        /// </summary>
        public void Stop()
        {
            _backupTimer?.Dispose();
            _backupTimer = null;
        }

        private static string GetBackupPath(string saveId, IDataBaseService dataBaseService)
        {
            string folder = Path.Combine(AppDataHelper.GetAppDataSubFolder(BackupsFolderName, false), dataBaseService.GetDataBaseName());

            return Path.Combine(folder, saveId + BackupExtension);
        }
    }
}

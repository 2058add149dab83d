using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.Common;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Резервная копия открытого плана на диске пользователя (по базе и идентификатору плана):
    /// пока план открыт на изменение, его несохранённое состояние периодически записывается, чтобы
    /// после сбоя план можно было восстановить; после сохранения копия удаляется.
    /// </summary>
    public class PlanBackupManager
    {
        private const string BackupFolderName = "PlanBackups";
        private static readonly TimeSpan BackupInterval = TimeSpan.FromMinutes(5);

        private readonly ShortPlanViewModel _plan;
        private readonly IDataBaseService _dataBaseService;
        private readonly Func<bool> _hasChanges;
        private readonly Action _takeWorksBack;
        private SynchronizationContext _context;
        private Timer _timer;

        /// <param name="plan">Открытый план.</param>
        /// <param name="dataBaseService">Сервис базы (её имя разделяет копии разных баз).</param>
        /// <param name="hasChanges">Есть ли несохранённые изменения.</param>
        /// <param name="takeWorksBack">Забирает работы плана из редактора в том виде, в котором
        /// план сохраняется.</param>
        public PlanBackupManager(ShortPlanViewModel plan, IDataBaseService dataBaseService, Func<bool> hasChanges, Action takeWorksBack)
        {
            _plan = plan;
            _dataBaseService = dataBaseService;
            _hasChanges = hasChanges;
            _takeWorksBack = takeWorksBack;
        }

        /// <summary>
        /// Запускает периодическое резервирование; копии пишутся в потоке, который вызвал Start.
        /// </summary>
        public void Start()
        {
            _context = SynchronizationContext.Current ?? new SynchronizationContext();
            _timer = new Timer(state => _context.Post(s => SaveBackup(), null), null, BackupInterval, BackupInterval);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        /// <summary>
        /// Записывает копию, если есть несохранённые изменения.
        /// </summary>
        public void SaveBackup()
        {
            if (_timer == null || !_hasChanges())
            {
                return;
            }

            try
            {
                _takeWorksBack();
                _plan.SynchTaskItems();
                File.WriteAllText(GetBackupPath(_plan.SaveId, _dataBaseService, true), DataSerializer.SerealizeData(_plan.Model));
            }
            catch (Exception exception)
            {
                FileLogger.Log("Не удалось записать резервную копию плана: " + exception);
            }
        }

        public static bool Exists(string saveId, IDataBaseService dataBaseService)
        {
            return File.Exists(GetBackupPath(saveId, dataBaseService, false));
        }

        /// <summary>
        /// План из резервной копии; null, если копии нет, она не читается или плана больше нет в
        /// сервисе. Сведения о плане (имя, состояние, сроки) хранятся не в его XML, а у объекта
        /// плана, поэтому берутся у плана из сервиса.
        /// </summary>
        public static async Task<Plan> RestorePlanAsync(IPlanService planService, IDataBaseService dataBaseService, string saveId)
        {
            string path = GetBackupPath(saveId, dataBaseService, false);
            Plan current = File.Exists(path) ? await planService.GetPlanAsync(saveId) : null;
            if (current == null)
            {
                return null;
            }

            try
            {
                var restored = DataSerializer.DeserializeData<Plan>(File.ReadAllText(path));
                restored.PlanInfo = current.PlanInfo;
                return restored;
            }
            catch (Exception exception)
            {
                FileLogger.Log("Не удалось прочитать резервную копию плана: " + exception);
                return null;
            }
        }

        public static void DeleteBackup(string saveId, IDataBaseService dataBaseService)
        {
            string path = GetBackupPath(saveId, dataBaseService, false);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private static string GetBackupPath(string saveId, IDataBaseService dataBaseService, bool createFolder)
        {
            string folder = Path.Combine(AppDataHelper.GetAppDataSubFolder(BackupFolderName, createFolder), ToFileName(dataBaseService.GetDataBaseName()));
            if (createFolder && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return Path.Combine(folder, ToFileName(saveId) + ".xml");
        }

        private static string ToFileName(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string((name ?? string.Empty).Select(ch => invalid.Contains(ch) ? '_' : ch).ToArray());
        }
    }
}

/*
 * Holds the shared NLog logger. The first time Log is touched, it writes one Info entry describing
 * the product and the machine. The static constructor sets Default before ShowStartupInfo runs, so
 * the startup entry goes through that same logger.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using NLog;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Helpers
{
    public static class Log
    {
        public static Logger Default { get; }

        static Log()
        {
            Default = LogManager.GetCurrentClassLogger();
            ShowStartupInfo();
        }

        private static void ShowStartupInfo()
        {
            string executedAssemblyPath;

            try
            {
                // GetEntryAssembly can return null, for example under an unmanaged entry point;
                // the resulting exception is caught and the calling assembly's location is used
                // instead.
                executedAssemblyPath = Assembly.GetEntryAssembly().Location;
            }
            catch
            {
                executedAssemblyPath = Assembly.GetCallingAssembly().Location;
            }
            
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(executedAssemblyPath);
            // Builds one multi-line message from the file's version info (product name, version
            // and path), then adds the OS, .NET version, machine, domain, user and interactive
            // mode.
            var info = new StringBuilder();
            info.AppendLine();
            info.AppendLine("==========================================================================");
            info.AppendLine("Информация о продукте:");
            info.AppendLine($"Название продукта: {versionInfo.ProductName}");
            info.AppendLine($"Версия продукта: {versionInfo.ProductVersion}");
            info.AppendLine($"Полный путь к исполняемому файлу: {versionInfo.FileName}");
            info.AppendLine();
            info.AppendLine("Информация об окружении:");
            info.AppendLine($"Версия ОС: {Environment.OSVersion}");
            info.AppendLine($"Версия .Net: {Environment.Version}");
            info.AppendLine($"Имя компьютера: {Environment.MachineName}");
            info.AppendLine($"Домен: {Environment.UserDomainName}");
            info.AppendLine($"Имя пользователя: {Environment.UserName}");
            info.AppendLine($"Интерактивный режим: {(Environment.UserInteractive ? "да" : "нет")}");
            info.AppendLine("==========================================================================");
            Default.Info(info.ToString());
        }
    }
}

/*
 * Lists the programs registered under the machine-wide Uninstall key. Only subkeys with a string
 * DisplayName appear, each with its version and install location. If the Uninstall key itself is
 * missing, the report says the registry branch was not found.
 */
using System.Text;
using Microsoft.Win32;

namespace Elvedex.Common.ErrorHandling.Informators
{
    /// <summary> 
    /// Информация об установленных программах 
    /// </summary> 
    public class InstalledProgramInformator : IInformator
    {
        private const string UninstalKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary> 
        /// Получить информацию об установленных программах 
        /// </summary> 
        public string GetInfo()
        {
            var sb = new StringBuilder();

            sb.AppendLine("Список установленных программ:");
            sb.AppendLine();

            RegistryKey installedSoftwareKey =
                Registry.LocalMachine.OpenSubKey(UninstalKeyPath);
            if (installedSoftwareKey != null)
            {
                foreach (string installetProduct in installedSoftwareKey.GetSubKeyNames())
                {
                    var installedSofwareValues = installedSoftwareKey.OpenSubKey(installetProduct);
                    var applicationName = installedSofwareValues.GetValue("DisplayName") as string;
                    if (applicationName != null)
                    {
                        sb.AppendLine("Название программы: " + applicationName);
                        sb.AppendLine("Версия программы: " + GetRegistryValue(installedSofwareValues, "DisplayVersion"));
                        sb.AppendLine("Путь установки: " + GetRegistryValue(installedSofwareValues, "InstallLocation"));
                        sb.AppendLine();
                    }
                }
            }
            else
            {
                sb.AppendLine("Не найдена ветка реестра.");
            }
            return sb.ToString();
        }

        private static string GetRegistryValue(RegistryKey key, string valueName)
        {
            // Values that are missing, empty, or not strings, such as a DWORD, all print as "Не
            // определено".
            var value = key.GetValue(valueName) as string;
            return !string.IsNullOrEmpty(value) ? value : "Не определено";
        }
    }
}

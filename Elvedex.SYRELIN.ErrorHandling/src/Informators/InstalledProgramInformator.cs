/*
 * Lists every program with a string DisplayName under the native HKLM uninstall branch, giving its
 * name, version and install path; the WOW6432Node branch is not read. A missing branch produces a
 * single line saying it was not found.
 */
using Microsoft.Win32;
using System.Text;

namespace Elvedex.SYRELIN.ErrorHandling.Informators
{
    public class InstalledProgramInformator : IInformator
    {
        private const string UninstalKeyPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";

        public string GetInfo()
        {
            var stringInfo = new StringBuilder();
            stringInfo.AppendLine("Список установленных программ:");
            stringInfo.AppendLine();
            RegistryKey uninstalKey = Registry.LocalMachine.OpenSubKey(UninstalKeyPath);
            if (uninstalKey != null)
            {
                var keys = uninstalKey.GetSubKeyNames();
                foreach (var key in keys)
                {
                    var currentKey = uninstalKey.OpenSubKey(key);
                    // Entries with no DisplayName, or a non-string one, are skipped entirely
                    // rather than printed as undetermined.
                    var displayName = currentKey.GetValue("DisplayName") as string;
                    if (displayName == null)
                        continue;
                    stringInfo.AppendLine("Название программы: " + displayName);
                    stringInfo.AppendLine("Версия программы: " + GetRegistryValue(currentKey, "DisplayVersion"));
                    stringInfo.AppendLine("Путь установки: " + GetRegistryValue(currentKey, "InstallLocation"));
                    stringInfo.AppendLine();

                }
            }
            else
            {
                stringInfo.AppendLine("Не найдена ветка реестра.");
            }
            return stringInfo.ToString();
        }

        /// <summary>
        /// Empty, missing or non-string values all become "Не определено", so the version and path
        /// lines appear for every listed program.
        /// </summary>
        private static string GetRegistryValue(RegistryKey key, string valueName)
        {
            string value = (key.GetValue(valueName) as string);
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
            return "Не определено";
        }
    }
}

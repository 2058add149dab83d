/*
 * Lists installed programs whose uninstall entry has a publisher containing "ASCON" or "АСКОН".
 * GetInfo scans the native and then the WOW6432Node uninstall branches of HKLM through
 * InitProgramList, appending name, version and install path for each match. Selection is by
 * publisher alone, not by the product names in the header, and a product registered in both
 * branches is listed twice.
 */
using Microsoft.Win32;
using System.Text;

namespace Elvedex.SYRELIN.ErrorHandling.Informators
{
    public class InstalledAsconInformator : IInformator
    {
        private const string UninstalKeyPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string Uninstal32KeyPath = "Software\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        private const string PublisherName = "ASCON";
        private const string PublisherNameRus = "АСКОН";

        public string GetInfo()
        {
            var stringInfo = new StringBuilder();
            stringInfo.AppendLine("Список установленных программ Pilot-ICE и Лоцман:");
            stringInfo.AppendLine();
            InitProgramList(stringInfo, UninstalKeyPath);
            InitProgramList(stringInfo, Uninstal32KeyPath);
            return stringInfo.ToString();
        }

        
        private static void InitProgramList(StringBuilder stringInfo, string uninstalKeyPath)
        {
            RegistryKey uninstalKey = Registry.LocalMachine.OpenSubKey(uninstalKeyPath);
            if (uninstalKey == null)
            {
                // A missing branch writes one line naming its path and returns, so the other
                // branch is still scanned.
                stringInfo.AppendLine("Не найдена ветка реестра: " + uninstalKeyPath);
                return;
            }

            var keys = uninstalKey.GetSubKeyNames();
            foreach (var key in keys)
            {
                var currentKey = uninstalKey.OpenSubKey(key);
                var displayName = currentKey?.GetValue("DisplayName") as string;
                if (displayName == null)
                    continue;
                // GetRegistryValue turns a missing publisher into "Не определено", which matches
                // neither name, so such entries are skipped; Contains is case-sensitive, so
                // "Ascon" would not match.
                var publisher = GetRegistryValue(currentKey, "Publisher");
                if (!publisher.Contains(PublisherName) && !publisher.Contains(PublisherNameRus))
                {
                    continue;
                }

                stringInfo.AppendLine("Название программы: " + displayName);
                stringInfo.AppendLine("Версия программы: " + GetRegistryValue(currentKey, "DisplayVersion"));
                stringInfo.AppendLine("Путь установки: " + GetRegistryValue(currentKey, "InstallLocation"));
                stringInfo.AppendLine();
            }
        }

        private static string GetRegistryValue(RegistryKey key, string valueName)
        {
            // Non-string values also yield "Не определено", since the as-cast gives null for them.
            string value = (key?.GetValue(valueName) as string);
            return string.IsNullOrEmpty(value) ? "Не определено" : value;
        }
    }
}

/*
 * Builds a plain-text report of AutoCAD installations from the registry. GetInfo first lists every
 * installation entry under HKLM Software\Autodesk\AutoCAD. When that key exists, it lists the same
 * under the Wow6432Node view, and it ends with the current user's default version.
 * GetAutoCadVersions collects entries two levels below a root key and numbers them. GetAutoCadInfo
 * formats one entry's product name, language, release, location and first service pack, with
 * AddPrefix applying or dropping the line prefix. The "Service Packs" name passed from GetInfo is
 * the subkey searched for updates.
 */
using Microsoft.Win32;
using System.IO;
using System.Linq;
using System.Text;

namespace Elvedex.SYRELIN.ErrorHandling.Informators
{
    public class AcadVersionsInformator : IInformator
    {
        public string GetInfo()
        {
            StringBuilder acadVersionsInformation = new StringBuilder();
            acadVersionsInformation.AppendLine("Установленные версии AutoCAD'a:");

            string nodePath = "Software\\Autodesk\\AutoCAD";
            // A missing key yields null here, which GetAutoCadVersions turns into the
            // not-installed sentence.
            RegistryKey autocadKey = Registry.LocalMachine.OpenSubKey(nodePath);
            string acadNotInstalled = "На данном компьютере AutoCAD не установлен.";
            acadVersionsInformation.AppendLine(GetAutoCadVersions("Service Packs", autocadKey, acadNotInstalled));

            // The Wow6432Node branch is read only when the native branch exists; the empty
            // not-installed text means a missing Wow6432Node key adds just an empty line.
            if (Registry.LocalMachine.OpenSubKey(nodePath) != null)
            {
                nodePath = "Software\\Wow6432Node\\Autodesk\\AutoCAD";
                var autoCadKeyWow64 = Registry.LocalMachine.OpenSubKey(nodePath);
                acadNotInstalled = string.Empty;
                acadVersionsInformation.AppendLine(GetAutoCadVersions("Service Packs", autoCadKeyWow64, acadNotInstalled));
            }

            acadVersionsInformation.AppendLine(GetAutoCadCurrentVersionInfo("Service Packs"));

            return acadVersionsInformation.ToString();
        }

        /// <summary>
        /// Formats one installation key. With showPrefix, the first line starts with the entry
        /// number, e.g. index 2 gives "2. Название продукта: ...", and later lines start with
        /// prefixWithCopy; without it, no line has a prefix. Missing values print as empty text
        /// through the GetValue default.
        /// </summary>
        private static string GetAutoCadInfo(RegistryKey autoCadKey, string autoCadSpNodeName, bool showPrefix, int index)
        {
            StringBuilder acadInfo = new StringBuilder();
            string prefixWithCopy = " ";
            if (showPrefix)
            {
                for (int j = 0; j < j.ToString().Length + 2; j++)
                {
                    prefixWithCopy += " ";
                }
            }
            acadInfo.AppendLine(AddPrefix(showPrefix, (index).ToString() + ". ", "Название продукта: " + autoCadKey.GetValue("ProductName", string.Empty)));
            acadInfo.AppendLine(AddPrefix(showPrefix, prefixWithCopy, "Язык: " + autoCadKey.GetValue("Language", string.Empty)));
            acadInfo.AppendLine(AddPrefix(showPrefix, prefixWithCopy, "Версия: " + autoCadKey.GetValue("Release", string.Empty)));
            acadInfo.AppendLine(AddPrefix(showPrefix, prefixWithCopy, "Расположение: \"" + (string)autoCadKey.GetValue("Location", string.Empty) + "\""));

            // Only the first subkey name of the service-pack node is read, in the order
            // GetSubKeyNames returns them; when the node is absent or has no subkeys, the update
            // line is omitted.
            RegistryKey spKey = autoCadKey.OpenSubKey(autoCadSpNodeName);

            if (spKey != null && spKey.GetSubKeyNames().Length > 0)
            {
                RegistryKey rspKey = spKey.OpenSubKey(spKey.GetSubKeyNames()[0]);
                acadInfo.AppendLine(AddPrefix(
                    showPrefix, prefixWithCopy,
                    "Установленное обновление: \"" + rspKey.GetValue("PatchTitle", string.Empty) + "\" (" + rspKey.GetValue("Release", string.Empty)) + ")\r\n");
            }
            return acadInfo.ToString();
        }

        /// <summary>
        /// переберём все ветви реестра, в которых хранится информация о версиях автокада - получим перечень установленных версий автокада
        /// </summary>
        /// <param name="acadNotInstalled">Значение, которое возвращается, если автокад не обнаружен</param>
        private static string GetAutoCadVersions(string autoCadSpNodeName, RegistryKey autoCadNode, string acadNotInstalled)
        {
            // Returns acadNotInstalled unchanged for a null node. Otherwise every subkey two
            // levels below the node becomes one numbered entry, so version subkeys A and B holding
            // one and two child keys give entries 1, 2 and 3.
            StringBuilder autoCadVersionsInfo = new StringBuilder();
            if (autoCadNode == null)
            {
                autoCadVersionsInfo.Append(acadNotInstalled);
                return autoCadVersionsInfo.ToString();
            }
            //получим все ветви, которые подчинены ветви Autodesk\\AutoCAD, в этих ветвях хранятся версии acad-а
            var autoCadVersions = new System.Collections.Generic.List<RegistryKey>();
            foreach (string acadVersion in autoCadNode.GetSubKeyNames())
            {
                RegistryKey acadKey = autoCadNode.OpenSubKey(acadVersion);
                if (acadKey == null)
                {
                    continue;
                }
                foreach (string acadFormat in acadKey.GetSubKeyNames())
                {
                    // The grandchild is opened from the root by its combined relative path; a key
                    // that cannot be opened is skipped rather than ending the scan.
                    RegistryKey acadFormatKey = autoCadNode.OpenSubKey(Path.Combine(acadVersion, acadFormat));
                    if (acadFormatKey == null)
                    {
                        continue;
                    }
                    autoCadVersions.Add(acadFormatKey);
                }
            }
            //переберем все ветви с данными о версиях автокада, преобразуем полученные данные в строку и будем её анализировать
            int i = 1;
            // Numbering restarts at 1 on each call, so the Wow6432Node list begins its count
            // again.
            foreach (var autoCadRegHandle in autoCadVersions)
            {
                autoCadVersionsInfo.Append(GetAutoCadInfo(autoCadRegHandle, autoCadSpNodeName, true, i));
                i++;
            }
            return autoCadVersionsInfo.ToString();
        }

        private static string AddPrefix(bool showPrefix, string prefix, string stringInfo)
        {
            string result = string.Empty;
            if (showPrefix)
            {
                result = prefix;
            }
            result += stringInfo;
            return result;
        }

        /// <summary>
        /// Walks the current user's CurVer chain under HKCU Software\Autodesk\AutoCAD until a key
        /// has no CurVer value, then reads the key at the same relative path under HKLM. A missing
        /// HKCU root yields only the not-installed line; a missing HKLM counterpart leaves just the
        /// header.
        /// </summary>
        private static string GetAutoCadCurrentVersionInfo(string autoCadSpName)
        {
            StringBuilder autoCadVersionsInfo = new StringBuilder();
            var autoCadCurrentVersionKey = Registry.CurrentUser.OpenSubKey("Software\\Autodesk\\AutoCAD");
            if (autoCadCurrentVersionKey == null)
            {
                autoCadVersionsInfo.AppendLine("У текущего пользователя не установлен AutoCAD");
                return autoCadVersionsInfo.ToString();
            }
            autoCadVersionsInfo.AppendLine("Версия AutoCAD по умолчанию:\r\n");
            object currentVersionRegister;
            // Each CurVer names a subkey one level deeper. If that subkey is missing, the
            // default version details are left out.
            while ((currentVersionRegister = autoCadCurrentVersionKey.GetValue("CurVer")) != null)
            {
                //в параметре CurVer записана версия acad-а, запущенного по умолчанию
                //пока в параметре содержится версия acad-а, пройдём вглубь ветвей реестра в поисках параметров cc 
                //acad-а, его расположения и установленных сервис-паков
                var nextVersionKey = autoCadCurrentVersionKey.OpenSubKey((string)currentVersionRegister);
                if (nextVersionKey == null)
                {
                    return autoCadVersionsInfo.ToString();
                }
                autoCadCurrentVersionKey = nextVersionKey;
            }
            //получим данные о версии acad-а, запущенного по умолчанию
            string currenUserPath = Registry.CurrentUser.Name;
            // Strips the hive name and its backslash to get a hive-relative path, e.g.
            // "HKEY_CURRENT_USER\Software\Autodesk\AutoCAD\X\Y" becomes
            // "Software\Autodesk\AutoCAD\X\Y", which is then opened under HKLM.
            string localPath = autoCadCurrentVersionKey.Name.Remove(0, currenUserPath.Length + 1);
            var autoCadInstalledKey = Registry.LocalMachine.OpenSubKey(localPath);
            if (autoCadInstalledKey != null)
            {
                // showPrefix is false, so neither the index 0 nor any padding appears in this
                // block.
                autoCadVersionsInfo.Append(GetAutoCadInfo(autoCadInstalledKey, autoCadSpName, false, 0));
            }
            return autoCadVersionsInfo.ToString();
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace Elvedex.Common.ErrorHandling.Informators
{
    /// <summary> 
    /// Информация об установленных версиях AutoCAD'a 
    /// </summary> 
    public class AcadVersionsInformator : IInformator
    {
        /// <summary> 
        /// Получить информацию об установленных версиях AutoCAD'a 
        /// </summary> 
        public string GetInfo()
        {
            // The machine-wide native branch is read first. The Wow6432Node branch is read and
            // appended only when the native branch exists. The current user's default version
            // comes last.
            var stringInfo = new StringBuilder();

            stringInfo.AppendLine("Установленные версии AutoCAD'a:");

            string acadPath = @"Software\Autodesk\AutoCAD";
            RegistryKey acad = Registry.LocalMachine.OpenSubKey(acadPath);

            // Only the first branch shows this message when it is missing. The second call gets an
            // empty message, so a missing Wow6432Node branch adds just a blank line.
            string msgAcadNoInstalled = "На данном компьютере AutoCAD не установлен.";

            stringInfo.AppendLine(GetAutoCadVersions("Service Packs", acad, msgAcadNoInstalled));

            if (Registry.LocalMachine.OpenSubKey(acadPath) != null)
            {
                acadPath = @"Software\Wow6432Node\Autodesk\AutoCAD";
                msgAcadNoInstalled = string.Empty;
                acad = Registry.LocalMachine.OpenSubKey(acadPath);
                stringInfo.AppendLine(GetAutoCadVersions("Service Packs", acad, msgAcadNoInstalled));
            }
            stringInfo.AppendLine(GetAutoCadCurrentVersionInfo("Service Packs"));

            return stringInfo.ToString();
        }

        /// <summary> 
        /// Возвращает строку с информацией о AutoCAD 
        /// </summary> 
        /// <param name="autoCadKey">доступ к веткам реестра</param> 
        /// <param name="autoCadSpNodeName">название узла реестра для Service Packs для определенной версии AutoCAD</param> 
        /// <param name="showPrefix">если true то информация выводится с префиксом иначе нет</param> 
        /// <param name="index">номер версии AutoCAD</param> 
        private static string GetAutoCadInfo(RegistryKey autoCadKey, string autoCadSpNodeName, bool showPrefix, int index)
        {
            var stringInfo = new StringBuilder();

            string nPrefix = " ";
            if (showPrefix)
            {
                // Indentation for the lines that follow the numbered first line. It starts at one
                // space and grows only when showPrefix is true.
                for (int i = 0; i < i.ToString().Length + 2; i++)
                {
                    nPrefix += " ";
                }
            }

            // Numbered output looks like "1. Название продукта: ...". Missing registry values
            // print as empty text rather than throwing.
            stringInfo.AppendLine(AddPrefix(showPrefix, index + ". ", "Название продукта: " + autoCadKey.GetValue("ProductName", string.Empty)));
            stringInfo.AppendLine(AddPrefix(showPrefix, nPrefix, "Язык: " + autoCadKey.GetValue("Language", string.Empty)));
            stringInfo.AppendLine(AddPrefix(showPrefix, nPrefix, "Версия: " + autoCadKey.GetValue("Release", string.Empty)));
            stringInfo.AppendLine(AddPrefix(showPrefix, nPrefix, "Расположение: \"" + (string)autoCadKey.GetValue("Location", string.Empty) + "\""));

            // Only the first subkey name under the Service Packs node is reported as the installed
            // update. Registry enumeration order decides which one that is.
            var acadSp = autoCadKey.OpenSubKey(autoCadSpNodeName);
            if (acadSp != null && acadSp.GetSubKeyNames().Length != 0)
            {
                var acadCurrentSp = acadSp.OpenSubKey(acadSp.GetSubKeyNames()[0]);
                stringInfo.AppendLine(AddPrefix(showPrefix, nPrefix, "Установленное обновление: \"" + acadCurrentSp.GetValue("PatchTitle", string.Empty) + "\" (" + acadCurrentSp.GetValue("Release", string.Empty) + ")\r\n"));
            }

            return stringInfo.ToString();
        }

        /// <summary> 
        /// Получить описание узла реестра с информацией об установленной версии AutoCAD'a 
        /// </summary> 
        /// <param name="autoCadSpNodeName">название узла реестра для Service Packs</param> 
        /// <param name="autoCadNode"> 
        /// Ветка реестра соответствующая пути, указывающему на установленные версии AutoCAD'a 
        /// </param> 
        /// <param name="acadNotInstalled"> 
        /// Сообщение, выводимое при отсутствии AutoCAD'a в реестре 
        /// </param> 
        private static string GetAutoCadVersions(string autoCadSpNodeName, RegistryKey autoCadNode, string acadNotInstalled)
        {
            var stringInfo = new StringBuilder();

            if (autoCadNode == null)
            {
                stringInfo.Append(acadNotInstalled);
            }
            else
            {
                // Products sit two levels below the root, as root\<name>\<subname>. Only the
                // second-level keys are collected and described.
                List<RegistryKey> instAcads = new List<RegistryKey>();
                string[] subKeyNames = autoCadNode.GetSubKeyNames();
                foreach (string acadName in subKeyNames)
                {
                    RegistryKey acadKey = autoCadNode.OpenSubKey(acadName);
                    if (acadKey != null)
                    {
                        foreach (string acvd in acadKey.GetSubKeyNames())
                        {
                            // Path.Combine joins with a backslash, which is also the registry path
                            // separator, so this opens the grandchild key relative to the root.
                            RegistryKey acv = autoCadNode.OpenSubKey(Path.Combine(acadName, acvd));
                            if (acv != null)
                            {
                                instAcads.Add(acv);
                            }
                        }
                    }
                }
                // Numbering restarts at 1 for each branch, because each branch is a separate call.
                int index = 1;
                foreach (RegistryKey autoCadKey in instAcads)
                {
                    stringInfo.Append(GetAutoCadInfo(autoCadKey, autoCadSpNodeName, true, index));
                    ++index;
                }
            }
            return stringInfo.ToString();
        }

        /// <summary> 
        /// Если необходимо, добавляет префикс к строке 
        /// </summary> 
        /// <param name="showPrefix">если true, добавляет префикс, иначе нет</param> 
        /// <param name="prefix">префикс</param> 
        /// <param name="stringInfo">информация об AutoCAD'e</param> 
        private static string AddPrefix(bool showPrefix, string prefix, string stringInfo)
        {
            var result = string.Empty;

            // When showPrefix is false the prefix is dropped entirely, so the default-version
            // block is neither numbered nor indented.
            if (showPrefix) result = prefix;

            return result + stringInfo;
        }

        /// <summary> 
        /// Получить информацию о версии AutoCAD'a по умолчанию 
        /// </summary> 
        private static string GetAutoCadCurrentVersionInfo(string autoCadSpName)
        {
            var stringInfo = new StringBuilder();

            const string strAutocadRoot = @"Software\Autodesk\AutoCAD";
            var autocadRoot = Registry.CurrentUser.OpenSubKey(strAutocadRoot);

            if (autocadRoot != null)
            {
                stringInfo.AppendLine("Версия AutoCAD по умолчанию:\r\n");

                // Follows the CurVer chain. Each CurVer value names a child of the current key,
                // and the loop stops at the first key without CurVer or whose CurVer child is missing.
                while (true)
                {
                    //Текущая версия hkcu:\Software\Autodesk\AutoCAD\ 
                    var curSubKeyObj = autocadRoot.GetValue("CurVer");
                    if (curSubKeyObj == null)
                    {
                        break;
                    }

                    var nextRoot = autocadRoot.OpenSubKey((string)curSubKeyObj);
                    if (nextRoot == null)
                    {
                        break;
                    }

                    autocadRoot = nextRoot;
                }

                // The per-user path is mapped to the same relative path under HKLM. The root name
                // plus its backslash is stripped. For example,
                // "HKEY_CURRENT_USER\Software\Autodesk\AutoCAD\X" loses 18 characters and becomes
                // "Software\Autodesk\AutoCAD\X".
                string strHclmRoot = Registry.CurrentUser.Name;
                string strProperPath = autocadRoot.Name.Remove(0, (strHclmRoot.Length + 1));
                var properRoot = Registry.LocalMachine.OpenSubKey(strProperPath);

                // If HKLM has no matching key, only the heading is printed for the default
                // version.
                if (properRoot != null)
                {
                    stringInfo.Append(GetAutoCadInfo(properRoot, autoCadSpName, false, 0));
                }
            }
            else
            {
                stringInfo.AppendLine("У текущего пользователя не установлен AutoCAD");
            }

            return stringInfo.ToString();
        }
    }
}

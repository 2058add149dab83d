/*
 * Reports Microsoft Office packages from the machine-wide Office registry key. Each child of that
 * key that has a Common\InstalledPackages subkey gets a header naming it. Under the header, each
 * package subkey prints its default value as a name and its ProductVersion value. Children without
 * InstalledPackages are skipped silently, and a missing Office key prints that Office is not
 * installed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace Elvedex.Common.ErrorHandling.Informators
{
    /// <summary> 
    /// Информация об установленных версиях Office'a 
    /// </summary> 
    public class MicrosoftOfficeVersionInformator : IInformator
    {
        private const string OfficeRegisterKey = @"Software\Microsoft\Office";

        /// <summary> 
        /// Получить информацию об установленных версиях Microsoft Office. 
        /// </summary> 
        public string GetInfo()
        {
            var stringInfo = new StringBuilder();

            var officeRoot = Registry.LocalMachine.OpenSubKey(OfficeRegisterKey);

            if (officeRoot != null)
            {
                stringInfo.AppendLine("Установленные версии Microsoft Office:");

                // Every child key of the Office key is opened and visited in enumeration order;
                // only the InstalledPackages check below filters them.
                officeRoot.GetSubKeyNames().Select(subkey => officeRoot.OpenSubKey(subkey)).ToList().ForEach(officeProducts =>
                                                                                                                 {
                                                                                                                     var officeInstalledPackages = officeProducts.OpenSubKey(@"Common\InstalledPackages");

                                                                                                                     if (officeInstalledPackages != null)
                                                                                                                     {
                                                                                                                         // A registry key's Name is its full path with
                                                                                                                         // backslashes, so Path.GetFileName returns its last
                                                                                                                         // segment, e.g. "…\Office\16.0" gives "16.0".
                                                                                                                         stringInfo.AppendLine("\r\nВерсия установочного пакета " + Path.GetFileName(officeProducts.Name) + "\r\n");
                                                                                                                         // GetValue(string.Empty) reads the key's default
                                                                                                                         // value, and missing values become empty strings.
                                                                                                                         // Each entry already ends in "\r\n", so AppendLine
                                                                                                                         // leaves a blank line after every package.
                                                                                                                         officeInstalledPackages.GetSubKeyNames().
                                                                                                                                                 Select(officeInstalledPackages.OpenSubKey).
                                                                                                                                                 Select(installedApplication => installedApplication.GetValue(string.Empty, String.Empty) + "\r\n" +
                                                                                                                                                                                "Версия " +
                                                                                                                                                                                installedApplication.GetValue("ProductVersion", String.Empty) + "\r\n").ToList().ForEach(applicationVersion => stringInfo.AppendLine(applicationVersion));
                                                                                                                     }
                                                                                                                 });
            }
            else
            {
                stringInfo.AppendLine("Microsoft Office не установлен");
            }
            return stringInfo.ToString();
        }
    }
}

/*
 * Reports Office packages recorded under HKLM Software\Microsoft\Office. Each direct subkey that
 * has a Common\InstalledPackages child becomes a section headed by the subkey's last name segment.
 * Each section lists every package's default value and ProductVersion. If the Office key is
 * absent, only a not-installed line is written; if it exists but no subkey has that child, only
 * the heading remains.
 */
using Microsoft.Win32;
using System.IO;
using System.Linq;
using System.Text;

namespace Elvedex.SYRELIN.ErrorHandling.Informators
{
    public class MicrosoftOfficeVersionInformator : IInformator
    {
        private const string OfficeRegisterKey = @"Software\Microsoft\Office";

        public string GetInfo()
        {
            var stringInfo = new StringBuilder();
            var hkLmSoftware = Registry.LocalMachine.OpenSubKey(OfficeRegisterKey);
            if(hkLmSoftware != null)
            {
                stringInfo.AppendLine("Установленные версии Microsoft Office:");
                var officeInstalledApplications =
                    from productInstallPath in hkLmSoftware.GetSubKeyNames().Select(n => hkLmSoftware.OpenSubKey(n))
                    let officeInstalled = productInstallPath.OpenSubKey(@"Common\InstalledPackages")
                    where officeInstalled != null
                    select new { productInstallPath, officeInstalled };

                //перебираем по вложенным подключам - для определения версии каждой программы
                foreach (var office in officeInstalledApplications)
                {
                    var officeInstalled = office.officeInstalled;
                    // Path.GetFileName takes the text after the last backslash of the full key
                    // name, e.g. "HKEY_LOCAL_MACHINE\Software\Microsoft\Office\X" gives "X".
                    stringInfo.AppendLine("\r\nВерсия установочного пакета " + Path.GetFileName(office.productInstallPath.Name) + "\r\n");
                    officeInstalled.GetSubKeyNames()
                                    .Select(officeInstalled.OpenSubKey)
                                    .Select(installedApplication => installedApplication.GetValue(string.Empty, string.Empty) + 
                                    "\r\nВерсия " + installedApplication.GetValue("ProductVersion", string.Empty) + "\r\n")
                                    .ToList()
                                    .ForEach(applicationVersion => stringInfo.AppendLine(applicationVersion));
                }
            }
            else
            {
                stringInfo.AppendLine("Microsoft Office не установлен");
            }

            return stringInfo.ToString();
        }
    }
}

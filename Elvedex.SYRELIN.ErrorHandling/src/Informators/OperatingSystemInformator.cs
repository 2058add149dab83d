/*
 * Describes the operating system from WMI. GetInfo queries Win32_OperatingSystem, turns each
 * returned object into a property-name-to-value dictionary and prints a fixed set of properties
 * under labels for each one. It then picks the first entry whose Primary property is true and adds
 * its caption, the current user and domain names, and the result of IsUsedUserAccauntControl.
 * Values are printed as WMI supplies them, with no unit or date conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Text;

namespace Elvedex.SYRELIN.ErrorHandling.Informators
{
    public class OperatingSystemInformator : IInformator
    {
        /// <summary>
        /// Проверяет, включен ли UAC.
        /// </summary>
        public static bool IsUsedUserAccauntControl()
        {
            // The result comes only from the role membership of the current Windows identity: it
            // is true when that identity is not in the built-in Administrators role.
            var wpId = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return (!wpId.IsInRole(WindowsBuiltInRole.Administrator));
        }

        public string GetInfo()
        {
            var operatingSystemInfo = new StringBuilder();
            // Keys are WMI property names and values are the printed labels; a property absent
            // from an object prints "Не определено".
            var multiLanguageKeyValueDictionary = new Dictionary<string, string>
            {
                { "Caption", "Название ОС" },
                { "Version", "Версия" },
                { "OSArchitecture", "Разрядность" },
                { "CSName", "Имя системы" },
                { "OSType", "Тип ОС" },
                { "Primary", "Является ли ОС основной" },
                { "ServicePackMajorVersion", "Главный номер версии пакета обновлений" },
                { "ServicePackMinorVersion", "Второстепенный номер версии пакета обновлений" },
                { "SystemDevice", "Физический раздел диска(местоположение)" },
                { "SystemDrive", "Буква диска(местоположение)" },
                { "WindowsDirectory", "Каталог Windows OC" },
                { "SystemDirectory", "Системный каталог" },
                { "FreeVirtualMemory", "Доступная виртуальная память" },
                { "TotalVirtualMemorySize", "Всего виртуальной памяти" },
                { "TotalVisibleMemorySize", "Всего физической памяти" },
                { "CountryCode", "Код региона" },
                { "RegisteredUser", "Имя пользователя" },
                { "LastBootUpTime", "Время загрузки ОС(last)" },
                { "NumberOfProcesses", "Число активных процессов" },
                { "CodeSet", "Кодировка по умолчанию" }
            };
            var wmiOs = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
            // Each WMI object becomes its own dictionary so that later lookups by name are
            // uniform; a property with a null value stays null and prints as empty text.
            var versionPropertiesList = wmiOs.Get().Cast<ManagementObject>().Select((wmiHd) => wmiHd.Properties.Cast<PropertyData>().ToDictionary<PropertyData, string, object>(sp => sp.Name, sp => sp.Value)).ToList();

            operatingSystemInfo.AppendLine("Установленные версии операционных систем:");
            for (int i = 0; i < versionPropertiesList.Count; i++)
            {
                operatingSystemInfo.AppendLine();
                // Numbering starts at 0, so a single system is shown as №0.
                operatingSystemInfo.AppendLine("Операционная система №" + i + " :");
                var properties = versionPropertiesList[i];
                foreach (var multiLanguageKeyValuePair in multiLanguageKeyValueDictionary)
                {
                    operatingSystemInfo.AppendLine(multiLanguageKeyValuePair.Value + ": " + GetOsPropertyValue(properties, multiLanguageKeyValuePair.Key));
                }
            }
            // Find returns the first match, or null if none. The cast throws when Primary is
            // missing, because the lookup then returns the string "Не определено", or when it is
            // null; the catch turns both cases into false, so such entries are never chosen.
            Dictionary<string, object> currentOs = versionPropertiesList.Find(propertiesOs =>
            {
                try
                {
                    return (bool) GetOsPropertyValue(propertiesOs, "Primary");
                }
                catch
                {
                    return false;
                }
                
            });
            if (currentOs != null)
            {
                operatingSystemInfo.AppendLine("\r\nТекущая версия операционной системы:\r\n");
                operatingSystemInfo.AppendLine((string)currentOs["Caption"]);
                operatingSystemInfo.AppendLine("Имя пользователя: " + Environment.UserName);
                operatingSystemInfo.AppendLine("Название домена: " + Environment.UserDomainName);
                operatingSystemInfo.AppendLine("Включен ли UAC: " + (IsUsedUserAccauntControl() ? "Да" : "Нет"));
            }
            else
            {
                operatingSystemInfo.AppendLine("Текущая версия операционной системы не определена.");
            }

            return operatingSystemInfo.ToString();
        }

        /// <summary>
        /// TryGetValue keeps a present null value as null; only a missing name is replaced by the
        /// placeholder string.
        /// </summary>
        private static object GetOsPropertyValue(Dictionary<string, object> propertiesOs, string propertyName)
        {
            object value;
            if (!propertiesOs.TryGetValue(propertyName, out value))
            {
                value = "Не определено";
            }
            return value;
        }
    }
}

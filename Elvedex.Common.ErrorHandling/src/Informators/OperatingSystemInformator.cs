/*
 * Describes the operating system through WMI. Every Win32_OperatingSystem instance is first turned
 * into a dictionary of property names and values. For each instance, the labelled properties in
 * propertyLabels are then printed, with "Не определено" for absent ones. The first instance whose
 * Primary property is true then gets a short summary with its caption, the current user, the
 * domain and a UAC flag. That flag is derived only from whether the process runs in the
 * Administrator role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Principal;
using System.Text;

namespace Elvedex.Common.ErrorHandling.Informators
{
    /// <summary> 
    /// Информация об операционных системах 
    /// </summary> 
    public class OperatingSystemInformator : IInformator
    {
        /// <summary> 
        /// Проверяет, запущен ли процесс без прав администратора (признак включенного UAC) 
        /// </summary> 
        /// <returns>true, если текущий пользователь не в роли администратора, иначе false</returns> 
        public static bool IsUsedUserAccauntControl()
        {
            // Returns true whenever the current identity is not in the Administrator role, so a
            // plain user account reads as UAC enabled whatever the system setting is.
            return !new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary> 
        /// Получить информацию об установленных версиях Windows 
        /// </summary> 
        public string GetInfo()
        {
            var stringInfo = new StringBuilder();

            // Maps WMI property names to the Russian labels printed for them; only these
            // properties are reported.
            var propertyLabels = new Dictionary<string, string>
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

            var managObjSearcher = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
            var managObjCollection = managObjSearcher.Get();
            // Each WMI object is copied into a name-to-value dictionary, so the later lookups no
            // longer touch the WMI collection.
            List<Dictionary<string, object>> osVersions = managObjCollection.Cast<ManagementObject>().Select(wmiHd => wmiHd.Properties.Cast<PropertyData>().ToDictionary(sp => sp.Name, sp => sp.Value)).ToList();
            stringInfo.AppendLine("Установленные версии операционных систем:");
            for (int i = 0; i < osVersions.Count; i++)
            {
                stringInfo.AppendLine();
                // Systems are numbered from zero, so a single instance is shown as "№0".
                stringInfo.AppendLine("Операционная система №" + i + " :");
                var propertiesOs = osVersions[i];
                // получение информации из перечня предопределённых запросов 
                foreach (var property in propertyLabels)
                {
                    // A property that exists with a null value prints as an empty value after the
                    // label, not as "Не определено".
                    stringInfo.AppendLine(property.Value + ": " + GetOsPropertyValue(propertiesOs, property.Key));
                }
            }

            var currentOsProperties = osVersions.Find(propertiesOs =>
            {
                try
                {
                    // A missing Primary property comes back as the string "Не определено", and the
                    // cast throws InvalidCastException. A null value throws on unboxing. Both
                    // cases are caught and count as not primary.
                    return (bool)GetOsPropertyValue(propertiesOs, "Primary");
                }
                catch { return false; }
            });

            if (currentOsProperties != null)
            {
                // получение информации о текущей ОС
                stringInfo.AppendLine("\r\nТекущая версия операционной системы:\r\n");
                stringInfo.AppendLine(((string)currentOsProperties["Caption"]));
                stringInfo.AppendLine("Имя пользователя: " + Environment.UserName);
                stringInfo.AppendLine("Название домена: " + Environment.UserDomainName);
                stringInfo.AppendLine("Включен ли UAC: " + (IsUsedUserAccauntControl() ? "Да" : "Нет"));
            }
            else
            {
                stringInfo.AppendLine("Текущая версия операционной системы не определена.");
            }

            return stringInfo.ToString();
        }

        /// <summary>
        /// Returns the raw WMI value, or the "Не определено" text when the property name is absent
        /// from the dictionary.
        /// </summary>
        private static object GetOsPropertyValue(Dictionary<string, object> propertiesOs, string propertyName)
        {
            object value;
            if (!propertiesOs.TryGetValue(propertyName, out value))
            { value = "Не определено"; }
            return value;
        }
    }
}

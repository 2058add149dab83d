using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Elvedex.Specificator.PluginBase;
using Elvedex.SYRELIN.ErrorHandling;

namespace Elvedex.SYRELIN.Specificator.Manager
{
    /// <summary>
    /// Класс представляющий собой параметры плагина для формирования выходной документации
    /// </summary>
    public class PluginInfo
    {
        #region Свойства
        /// <summary>
        /// Работа плагина в отдельном потоке
        /// </summary>
        public bool Async { get; set; }

        /// <summary>
        /// Расширения шаблонов для формирования выходной документации
        /// </summary>
        public List<string> Extensions { get; set; }

        /// <summary>
        /// Форматы плагина
        /// </summary>
        public List<string> Formats { get; set; }

        /// <summary>
        /// Имя плагина
        /// </summary>
        public string FriendlyName { get; set; }

        /// <summary>
        /// Состояние плагина
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Тип dll плагина, хранящей данные плагина
        /// </summary>
        public Type Type { get; set; }

        #endregion

        /// <summary>
        /// Проверяет файл шаблона на соответствие шаблона плагину
        /// </summary>
        /// <param name="fileName">Имя файла шаблона</param>
        public void CheckTemplate(string fileName)
        {
            // The template name is taken without extension; for "Spec" and extensions "docx,xlsx"
            // it checks "Spec.docx" then "Spec.xlsx" and stops at the first that exists.
            IsEnabled = false;
            // Extensions is null until LoadFromAssembly succeeds, so this must run only after it.
            foreach (string extension in Extensions)
            {
                if (System.IO.File.Exists(fileName + "." + extension))
                {
                    IsEnabled = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Загружает информацию о плагине из сборки
        /// </summary>
        /// <param name="assembly">Сборка плагина</param>
        /// <returns>Результат загрузки</returns>
        public bool LoadFromAssembly(Assembly assembly)
        {
            try
            {
                // GetTypes throws when a dependent type cannot load; the catch turns that into a
                // dialog and a false result instead of aborting the caller's scan.
                foreach (var type in assembly.GetTypes())
                {
                    if (type.IsPublic && !type.IsAbstract)
                    {
                        var attrib = type.GetCustomAttributes(false).FirstOrDefault(item => item is PluginAttribute) as PluginAttribute;
                        // Only the first public concrete type carrying PluginAttribute is used;
                        // any further plugin types in the same assembly are ignored.
                        if (attrib != null)
                        {
                            FriendlyName = attrib.FriendlyName;
                            // The attribute lists extensions comma-separated; entries are not
                            // trimmed, so "docx, xlsx" yields " xlsx" with a leading space.
                            Extensions = attrib.Extensions.Split(',').ToList();
                            Type = type;
                            Async = attrib.Async;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This shows a UI dialog even when the caller runs in silent mode.
                Dialog.ShowMessage(new Exception("Не могу загрузить плагин: " + assembly.FullName, ex));
            }
            return false;
        }
    }
}

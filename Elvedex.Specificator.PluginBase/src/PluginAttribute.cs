using System;

namespace Elvedex.Specificator.PluginBase
{
    /// <summary>
    /// Помечает класс плагина формирования выходной документации
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class PluginAttribute : Attribute
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="PluginAttribute"/>
        /// </summary>
        /// <param name="friendlyName">Имя плагина</param>
        /// <param name="extensions">Расширения шаблонов через запятую</param>
        public PluginAttribute(string friendlyName, string extensions)
        {
            FriendlyName = friendlyName;
            Extensions = extensions;
        }

        /// <summary>
        /// Имя плагина
        /// </summary>
        public string FriendlyName { get; private set; }

        /// <summary>
        /// Расширения шаблонов через запятую
        /// </summary>
        public string Extensions { get; private set; }

        /// <summary>
        /// Работа плагина в отдельном потоке
        /// </summary>
        public bool Async { get; set; }
    }
}

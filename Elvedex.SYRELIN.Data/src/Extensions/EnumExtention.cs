using System;

namespace Elvedex.SYRELIN.Data.Extensions
{
    public static class EnumExtention
    {
        /// <summary>
        /// Метод для получения локализированного описания значения Enum из файла с регионозависимыми данными
        /// </summary>
        /// <param name="value">Значение enum-значения, описание которого запрашивается</param>
        /// <returns></returns>
        public static string GetLocalizedDescription(Enum value)
        {
            try
            {
                string resValue = Ru.SYRELIN.Localization.Properties.Resources.ResourceManager.GetString(Elvedex.Common.EnumExtention.GetDescription(value));
                return resValue;
            }
            catch (Exception)
            {
                // If the description lookup or resource access throws, the enum member's own name
                // is returned instead.
                return value.ToString();
            }
        }
    }
}

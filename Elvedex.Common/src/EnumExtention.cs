/*
 * Reads DescriptionAttribute text from enum members through reflection. GetDescription handles one
 * value, and GetKeyPairValue lists every described member of an enum type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Elvedex.Common
{
    /// <summary>
    /// Расширения перечислений
    /// </summary>
    public static class EnumExtention
    {
        /// <summary>
        /// получить описание элемента перечисления
        /// </summary>
        /// <param name="enumObj">объект перечисления</param>
        /// <returns>описание</returns>
        public static string GetDescription(this Enum enumObj)
        {
            // The field is found by the value's name, so enumObj must be a value with a declared
            // member.
            var attributes =
                enumObj.GetType().GetField(enumObj.ToString()).GetCustomAttributes(false).FirstOrDefault(
                    item => item is DescriptionAttribute) as DescriptionAttribute;

            // With no Description, the member name itself is returned.
            if (attributes == null)
                return enumObj.ToString();
            return attributes.Description;
        }


        public static IEnumerable<KeyValuePair<string, T?>> GetKeyPairValue<T>() where T : struct
        {
            var result = new List<KeyValuePair<string, T?>>();
            // For an enum this includes the instance value__ field, which has no Description and
            // so is skipped at the check below.
            foreach (var fieldInfo in typeof(T).GetFields())
            {
                var attrib = fieldInfo.GetCustomAttributes(false).FirstOrDefault(item => item is DescriptionAttribute) as DescriptionAttribute;
                if (attrib != null)
                {
                    // The field is static, so the argument to GetValue is ignored and the member's
                    // own value is returned.
                    result.Add(new KeyValuePair<string, T?>(attrib.Description, (T)fieldInfo.GetValue(typeof(T))));
                }
            }
            return result;
        }

    }
}

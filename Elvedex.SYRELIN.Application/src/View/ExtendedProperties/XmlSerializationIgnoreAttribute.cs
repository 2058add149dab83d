using System;

namespace Elvedex.SYRELIN.Application.View.ExtendedProperties
{
    /// <summary>
    /// Свойство не сохраняется в XML.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class XmlSerializationIgnoreAttribute : Attribute
    {
    }
}

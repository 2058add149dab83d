using System;

namespace Elvedex.SYRELIN.Application.View.ExtendedProperties
{
    /// <summary>
    /// Свойство не привязывается к дочерним работам.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreChildBindAttribute : Attribute
    {
    }
}

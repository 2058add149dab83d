/*
 * Bitness values for a system or application; each carries its display text in a Description
 * attribute, and None marks a bitness that could not be determined.
 */
using System.ComponentModel;

namespace Elvedex.Common.ErrorHandling
{
    /// <summary>
    ///     Разрядность системы/приложения
    /// </summary>
    public enum Capacity
    {
        [Description("Не определено")]
        None,
        [Description("x32")]
        x32,
        [Description("x64")]
        x64
    }
}

/*
 * Bitness values x32 and x64, plus None; each carries Description text.
 */
using System.ComponentModel;

namespace Elvedex.SYRELIN.ErrorHandling
{
    public enum Capacity
    {
        [Description("Не определено")] None,
        [Description("x32")] x32,
        [Description("x64")] x64
    }
}

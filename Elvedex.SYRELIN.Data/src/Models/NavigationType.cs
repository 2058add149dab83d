/*
 * Navigation targets with fixed numeric values from 0 to 2.
 */
namespace Elvedex.SYRELIN.Data.Models
{
    public enum NavigationType
    {
        Launcher = 0,
        Configurator = 1,
        TaskExecution = 2
    }
}

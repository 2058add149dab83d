/*
 * Filters tasks: all of them, or only those from the dictionary.
 */
using System.ComponentModel;

namespace Elvedex.SYRELIN.Data.Models
{
    public enum TaskType
    {
        [Description("All")] All = 0,
        [Description("OnlyFromDictionary")] FromDictionary = 1
    }
}

/*
 * Holds the Pilot type names as string constants. Casing differs between them, with PlanFolder in
 * upper case, so each value must be used exactly as written.
 */
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    static class TypeNames
    {
        public const string Plan = "syrelin_plan";
        public const string PlanFolder = "SYRELIN_Plan_Folder";
        public const string GlobalSettings = "syrelin_global_settings";
        public const string Schedule = "syrelin_schedule";
        public const string WorkDictionary = "syrelin_work_dictionary";
    }
}

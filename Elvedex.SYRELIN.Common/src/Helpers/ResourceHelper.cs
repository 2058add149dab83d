/*
 * Both methods return the string they are called on unchanged; the second argument is not used.
 */
namespace Elvedex.SYRELIN.Common.Helpers
{
    public static class ResourceHelper
    {
        public static string ProjectToProjectStructure(this string loodsmanResource, string networkResource)
        {
            return loodsmanResource;
        }

        public static string PlanToProject(this string planResource, string projectResource)
        {
            return planResource;
        }
    }
}

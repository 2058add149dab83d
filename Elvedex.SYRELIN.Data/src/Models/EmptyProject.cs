/*
 * A Project created with a null first argument and a structure that ResourceHelper builds from the
 * localized WithoutProject and WithoutProjectStructure resources.
 */
using Elvedex.SYRELIN.Common.Helpers;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Data.Models
{
    public class EmptyProject : Project
    {
        public EmptyProject() : base(null,
            ResourceHelper.ProjectToProjectStructure(Resources.WithoutProject, Resources.WithoutProjectStructure))
        {
        }
    }
}

// Stand-in for Omu.ValueInjecter (InjectFrom): a small working replacement that copies properties by reflection.
using Omu.ValueInjecter.Injections;

namespace Omu.ValueInjecter
{
    public static class InjectionExtensions
    {
        /// <summary>Runs a new <typeparamref name="T"/> from <paramref name="source"/> into <paramref name="target"/>.</summary>
        /// <returns>The target, filled.</returns>
        public static object InjectFrom<T>(this object target, object source)
            where T : LoopInjection, new()
        {
            return new T().Map(source, target);
        }
    }
}

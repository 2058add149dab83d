// Stand-in for Omu.ValueInjecter (LoopInjection): a small working replacement that copies properties by reflection.
using System.Reflection;

namespace Omu.ValueInjecter.Injections
{
    /// <summary>
    /// Injection that walks the source's readable public instance properties and hands each one to
    /// <see cref="Execute"/>. By default a property is copied into the target's property of the same
    /// name and type, where that one can be written.
    /// </summary>
    public class LoopInjection
    {
        internal object Map(object source, object target)
        {
            foreach (var sp in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (sp.CanRead && sp.GetIndexParameters().Length == 0)
                    Execute(sp, source, target);
            }
            return target;
        }

        protected virtual void Execute(PropertyInfo sp, object source, object target)
        {
            var tp = target.GetType().GetProperty(sp.Name);
            if (tp != null && tp.CanWrite && tp.PropertyType == sp.PropertyType)
                tp.SetValue(target, sp.GetValue(source, null), null);
        }
    }
}

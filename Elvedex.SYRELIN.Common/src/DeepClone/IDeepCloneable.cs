namespace Elvedex.SYRELIN.Common.DeepClone
{
    /// <summary>
    /// An object that makes its own deep copy; CloneInjection uses it instead of copying the
    /// object's properties.
    /// </summary>
    public interface IDeepCloneable<T>
    {
        T DeepClone();
    }
}

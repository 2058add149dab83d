/*
 * Exposes a read-only name for any type that implements it.
 */
namespace Elvedex.SYRELIN.Data.Interfaces
{
    public interface INamed
    {
        string Name { get; }
    }
}

/*
 * Contract for classes that produce one block of report text through GetInfo.
 */
namespace Elvedex.SYRELIN.ErrorHandling.Informators
{
    public interface IInformator
    {
        string GetInfo();
    }
}

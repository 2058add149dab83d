/*
 * Settings contract exposing a read-only header string.
 */
namespace Elvedex.SYRELIN.Data.Settings
{
    public interface ISettings
    {
        string Header { get; }
    }   
}

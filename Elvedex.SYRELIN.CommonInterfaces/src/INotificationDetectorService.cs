/*
 * Starts and stops notification polling through two parameterless methods.
 */
namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface INotificationDetectorService
    {
        void StartPolling();

        void StopPolling();
    }
}

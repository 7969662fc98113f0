/*
 * Contract for platform code that starts and stops a background service.
 */
namespace Telnorex.Interfaces
{
    public interface IBackgroundService
    {
        void StartBackground(string textService, bool isBackgrounding);
        void StopBackground();
    }
}

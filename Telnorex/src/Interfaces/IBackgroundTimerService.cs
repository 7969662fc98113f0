/*
 * Contract for a platform timer service that fetches all data.
 */
namespace Telnorex.Interfaces
{
    public interface IBackgroundTimerService
    {
        void GetAllData();
    }
}

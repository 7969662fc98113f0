/*
 * Contract for platform code returning the Firebase token and checking Google services.
 */
namespace Telnorex.Interfaces
{
    public interface IFirebaseService
    {
        string GetFirebaseToken();
        bool CheckGoogleServices();
    }
}

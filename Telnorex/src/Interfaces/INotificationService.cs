/*
 * Contract that builds a Notification from a Firebase push payload and sends a registration token
 * to the server.
 */
namespace Telnorex.Interfaces
{
    using Telnorex.Models;
    using Plugin.FirebasePushNotification.Abstractions;

    public interface INotificationService
    {
        Notification CreateNotification(FirebasePushNotificationDataEventArgs message);
        void SendRegistrationToServer(string token);
    }
}

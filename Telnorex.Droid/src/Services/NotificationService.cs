using System;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Interfaces;
using Telnorex.Models;
using Telnorex.Services;
using Plugin.FirebasePushNotification.Abstractions;
using Xamarin.Forms;

namespace Telnorex.Droid.Services
{
    /// <summary>
    /// Turns a push message into a coach notification. When the user's intrusion level allows it,
    /// the notification is stored and the home page is told ("Notification"/"Received").
    /// </summary>
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Keys of the message: "body" (text), and optionally "level" (1 to 3, default 1) and
        /// "idAdvice" (the advice it opens).
        /// </summary>
        public Notification CreateNotification(FirebasePushNotificationDataEventArgs message)
        {
            var notification = new Notification
            {
                Message = GetValue(message, "body"),
                Level = int.TryParse(GetValue(message, "level"), out var level) ? level : 1,
                IdAdvice = int.TryParse(GetValue(message, "idAdvice"), out var idAdvice) ? idAdvice : 0,
                Timestamp = DateTime.Now
            };

            // Level 0 receives nothing; each level receives the notifications up to its own.
            if (string.IsNullOrEmpty(notification.Message) || notification.Level > Settings.AccountNotificationIntrusionLevelPreference)
                return notification;

            new DatabaseManagerService().AddNotification(new NotificationEntity
            {
                Message = notification.Message,
                Timestamp = notification.Timestamp,
                IdAdvice = notification.IdAdvice
            });
            MessagingCenter.Send("Notification", "Received", notification);

            return notification;
        }

        public void SendRegistrationToServer(string token)
        {
            MyFirebaseIIDService.SendRegistrationToServer(token);
        }

        private static string GetValue(FirebasePushNotificationDataEventArgs message, string key)
        {
            return message.Data != null && message.Data.TryGetValue(key, out var value) ? value?.ToString() : null;
        }
    }
}

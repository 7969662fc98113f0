// Stand-in for the Plugin.FirebasePushNotification package, which no registry serves: the event raised when a push message reaches the device.
using System;
using System.Collections.Generic;
using Plugin.FirebasePushNotification.Abstractions;

namespace Plugin.FirebasePushNotification.Abstractions
{
    /// <summary>
    /// A received push message; the text is under the key "body".
    /// </summary>
    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data)
        {
            Data = data;
        }

        public IDictionary<string, object> Data { get; }
    }

    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);

    public interface IFirebasePushNotification
    {
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        /// <summary>
        /// Called by the device when a push message arrives.
        /// </summary>
        void ReceiveNotification(IDictionary<string, object> data);
    }
}

namespace Plugin.FirebasePushNotification
{
    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new FirebasePushNotificationImplementation();
    }

    internal class FirebasePushNotificationImplementation : IFirebasePushNotification
    {
        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;

        public void ReceiveNotification(IDictionary<string, object> data)
        {
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
        }
    }
}

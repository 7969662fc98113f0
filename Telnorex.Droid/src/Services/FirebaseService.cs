using Firebase.Iid;
using Telnorex.Interfaces;

namespace Telnorex.Droid.Services
{
    /// <summary>
    /// The device's Firebase push token.
    /// </summary>
    public class FirebaseService : IFirebaseService
    {
        public string GetFirebaseToken()
        {
            return FirebaseInstanceId.Instance.Token;
        }

        /// <summary>
        /// True when the Google services have given the device a push token.
        /// </summary>
        public bool CheckGoogleServices()
        {
            return !string.IsNullOrEmpty(FirebaseInstanceId.Instance?.Token);
        }
    }
}

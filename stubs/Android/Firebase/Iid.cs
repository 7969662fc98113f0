// Stand-in for Firebase.Iid (Xamarin.Firebase.Iid): the instance ID token, issued once per install and kept in the app's folder; issuing it starts the services that filter "com.google.firebase.INSTANCE_ID_EVENT".
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        internal const string InstanceIdEvent = "com.google.firebase.INSTANCE_ID_EVENT";

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public string Token
        {
            get
            {
                var path = TokenPath;
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
        }

        private static string TokenPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".firebase-iid-token");

        /// <summary>
        /// At app start: a new install gets a token, and the services listening for it are told.
        /// </summary>
        internal static void OnAppStart(Context context)
        {
            var path = TokenPath;
            if (File.Exists(path))
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Guid.NewGuid().ToString("N") + ":" + Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('='));
            context.StartService(new Intent(InstanceIdEvent));
        }
    }

    /// <summary>
    /// Service told when the token is issued or refreshed: OnTokenRefresh runs, then it stops.
    /// </summary>
    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }

        public override IBinder OnBind(Intent intent) => null;

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent.Action == FirebaseInstanceId.InstanceIdEvent)
                OnTokenRefresh();
            StopSelf();
            return StartCommandResult.NotSticky;
        }
    }
}

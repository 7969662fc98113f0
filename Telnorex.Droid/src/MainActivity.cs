using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.FirebasePushNotification;
using Plugin.FirebasePushNotification.Abstractions;
using Telnorex.DataAccess.Databases;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Droid.Services;
using Telnorex.Interfaces;
using Telnorex.Services;
using Xamarin.Forms;

namespace Telnorex.Droid
{
    /// <summary>
    /// The launcher activity: sets up Forms, tells the app about the device and registers the
    /// platform services before the app is created, since App reads them in its constructor.
    /// </summary>
    [Activity(Label = "Telnorex", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            // Sizes in density-independent units, as the pages measure themselves.
            var metrics = Resources.DisplayMetrics;
            App.DisplayScreenWidth = metrics.WidthPixels / metrics.Density;
            App.DisplayScreenHeight = metrics.HeightPixels / metrics.Density;
            App.DisplayScaleFactor = metrics.Density;
            // The in-home Caldabex panel reports a model name containing "Caldabex".
            App.IsCaldabex = Build.Model.Contains("Caldabex");
            App.DeviceHasNotch = Window.DecorView.RootWindowInsets?.DisplayCutout != null;

            DependencyService.Register<ISqLite, SqLiteConn>();
            DependencyService.Register<ILogService, LogService>();
            DependencyService.Register<IBackgroundService, RejectionBackgroundService>();
            DependencyService.Register<IBackgroundTimerService, BackgroundTimerService>();
            DependencyService.Register<INotificationService, NotificationService>();
            DependencyService.Register<IFirebaseService, FirebaseService>();
            DependencyService.Register<IDownloader, Downloader>();
            DependencyService.Register<IFolderManagerService, FolderManagerService>();

            // Removed first: a second OnCreate in the same process must not hand each message on
            // twice.
            CrossFirebasePushNotification.Current.OnNotificationReceived -= OnNotificationReceived;
            CrossFirebasePushNotification.Current.OnNotificationReceived += OnNotificationReceived;

            LoadApplication(new App());
        }

        // The popups on screen take the back key first, as Rg.Plugins.Popup asks of its host.
        public override void OnBackPressed()
        {
            Rg.Plugins.Popup.Popup.SendBackPressed(base.OnBackPressed);
        }

        private static void OnNotificationReceived(object sender, FirebasePushNotificationDataEventArgs e)
        {
            DependencyService.Get<INotificationService>().CreateNotification(e);
        }
    }
}

using Telnorex.Commons;
using Telnorex.Interfaces;
using Xamarin.Forms;

namespace Telnorex.Services
{
    public static class BackgroundService
    {
        public static void StopPolling()
        {
            if (!Constants.IsServiceRunning) return;

            DependencyService.Get<IBackgroundService>().StopBackground();
            Constants.IsServiceRunning = false;
        }

        public static void StartPolling()
        {
            // StopPolling runs first so a restart never leaves a second background worker beside
            // the old one.
            StopPolling();

            // After StopPolling this flag is always false, so this return never fires.
            if (Constants.IsServiceRunning) return;

            switch (Device.RuntimePlatform)
            {
                // Only Android and iOS get a background worker; other platforms do nothing here.
                case "Android":
                case "iOS":
                    DependencyService.Get<IBackgroundService>().StartBackground("Mise à jour des données...", true);
                    break;
            }
        }
    }
}

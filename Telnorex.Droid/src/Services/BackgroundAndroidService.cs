using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Telnorex.Commons;
using Telnorex.Interfaces;
using Xamarin.Forms;

namespace Telnorex.Droid.Services
{
    /// <summary>
    /// Started by RejectionBackgroundService with the text to show in the extra "text". While it
    /// runs it fetches all data at once and then again every 15 minutes; GetAllData itself skips
    /// what is still fresh.
    /// </summary>
    [Service]
    public class BackgroundAndroidService : Service
    {
        private static readonly TimeSpan Period = TimeSpan.FromMinutes(15);

        private bool _isStopped;

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A second start while running keeps the one timer already going.
            if (Constants.IsServiceRunning)
            {
                return StartCommandResult.Sticky;
            }

            Constants.IsServiceRunning = true;
            Log.Info("Telnorex", intent.GetStringExtra("text"));

            DependencyService.Get<IBackgroundTimerService>().GetAllData();
            Device.StartTimer(Period, () =>
            {
                if (_isStopped)
                {
                    return false;
                }

                DependencyService.Get<IBackgroundTimerService>().GetAllData();
                return true;
            });

            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            _isStopped = true;
            Constants.IsServiceRunning = false;
            base.OnDestroy();
        }
    }
}

/*
 * Starts and stops BackgroundAndroidService on behalf of shared code through IBackgroundService.
 * StartBackground passes textService to the service as the "text" extra and logs any failure to
 * start it. StopBackground first broadcasts "CancelRequest" through MessagingCenter, then stops
 * the service and clears Constants.IsServiceRunning.
 */
using System;
using Android.App;
using Android.Content;
using Telnorex.Commons;
using Telnorex.Interfaces;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace Telnorex.Droid.Services
{
    public class RejectionBackgroundService : IBackgroundService
    {
        public void StartBackground(string textService, bool isBackgrounding) {
            var logService = new LogService();
            try
            {
                var intent = new Intent(Application.Context, typeof(BackgroundAndroidService));
                intent.PutExtra("text", textService);
                Forms.Context.StartService(intent);
            }
            catch (Exception e) {
                logService.WriteLog(e.Message);
            }
           
        }

        public void StopBackground() {
            // Sent before the service is stopped so that subscribers can cancel their pending
            // requests.
            MessagingCenter.Send<string>("Token", "CancelRequest");

            var intent = new Intent(Application.Context, typeof(BackgroundAndroidService));
            Forms.Context.StopService(intent);
            Constants.IsServiceRunning = false;
        }
    }
}

/*
 * Tests how the app starts and what it registers when it starts. Each test makes its own TestHost,
 * so every start gets a fresh HOME with empty settings and database. Settings are written before
 * Launch so that the start reads them. The last test registers a counting timer service in place
 * of the registered one. It then drives the background service through one start and one stop,
 * checking the shared running flag and the device's running services at each step.
 */
using System;
using System.Linq;
using Android.Content;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Droid.Services;
using Telnorex.Interfaces;
using Telnorex.Services;
using Telnorex.Views;
using Xamarin.Forms;
using Xunit;

namespace Telnorex.Tests
{
    /// <summary>
    /// The start through 003's MainActivity on the Android stand-in.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Only the case with both an email and a password saved lands on the home page. Either one
        /// alone, or neither, gives the login page.
        /// </summary>
        [Theory]
        [InlineData(null, null, typeof(LoginPage))]
        [InlineData("resident@telnorex.local", null, typeof(LoginPage))]
        [InlineData(null, "telnorex", typeof(LoginPage))]
        [InlineData("resident@telnorex.local", "telnorex", typeof(HomePage))]
        public void StartShowsLoginPageUnlessEmailAndPasswordAreSaved(string email, string password, Type expected)
        {
            using (var host = new TestHost())
            {
                // A null leaves the setting unset in the fresh home rather than writing an empty
                // value.
                if (email != null)
                    Settings.AccountEmailSettings = email;
                if (password != null)
                    Settings.AccountPasswordSettings = password;

                // Launch comes after the settings because the start is what reads them to pick the
                // first page.
                host.Launch();

                Assert.IsType(expected, host.CurrentPage);
            }
        }

        [Fact]
        public void MainActivityRegistersTheAndroidServices()
        {
            // Launch returns the host itself, so the chained call still leaves the using block to
            // dispose it.
            using (var host = new TestHost().Launch())
            {
                // Each assertion checks the concrete class that DependencyService hands back for
                // an interface after MainActivity has run.
                Assert.IsType<SqLiteConn>(DependencyService.Get<ISqLite>());
                Assert.IsType<LogService>(DependencyService.Get<ILogService>());
                Assert.IsType<RejectionBackgroundService>(DependencyService.Get<IBackgroundService>());
                Assert.IsType<BackgroundTimerService>(DependencyService.Get<IBackgroundTimerService>());
            }
        }

        [Fact]
        public void BackgroundServiceFetchesAtOnceWhileRunningAndStopsOnRequest()
        {
            using (var host = new TestHost().Launch())
            {
                // Replaces the timer service so the test can count GetAllData calls without any
                // data fetch.
                var timer = new CountingTimerService();
                // The registration goes through Run so it happens on the main looper before the
                // service is started.
                host.Run(() => DependencyService.RegisterSingleton<IBackgroundTimerService>(timer));

                host.Run(() => DependencyService.Get<IBackgroundService>().StartBackground("Mise à jour des données...", true));

                Assert.True(Constants.IsServiceRunning);
                // Exactly one call shows that the start fetched once, right away, and no more
                // before the assertion.
                Assert.Equal(1, timer.Calls);
                Assert.Contains(Context.GetRunningServices(), s => s is BackgroundAndroidService);

                // Stopping must both clear the shared flag and remove the Android service from the
                // running list.
                host.Run(() => DependencyService.Get<IBackgroundService>().StopBackground());

                Assert.False(Constants.IsServiceRunning);
                Assert.DoesNotContain(Context.GetRunningServices(), s => s is BackgroundAndroidService);
            }
        }

        private class CountingTimerService : IBackgroundTimerService
        {
            public int Calls { get; private set; }

            /// <summary>
            /// Each fetch request only bumps the counter.
            /// </summary>
            public void GetAllData() => Calls++;
        }
    }
}

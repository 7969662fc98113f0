using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Content;
using Android.OS;
using AndroidDevice;
using Rg.Plugins.Popup.Services;
using Telnorex.Commons;
using Xamarin.Forms;
using Xunit;

// HOME, TELNOREX_SERVER, Application.Current and DependencyService are process-wide, so the tests
// run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telnorex.Tests
{
    /// <summary>
    /// The app on the headless Android device, started through 003's MainActivity as the device
    /// program does. Creating a host gives the process a fresh HOME (empty settings and database)
    /// and points TELNOREX_SERVER at the given server, or at a closed port when none is given;
    /// Launch then starts the app. Use it as an IClassFixture for one home per test class, or
    /// create one per test. Dispose stops the app's services and restores the environment.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        private const string ClosedPort = "http://127.0.0.1:9/";

        private readonly string _oldHome;
        private readonly string _oldServer;

        public TestHost()
            : this(null)
        {
        }

        public TestHost(string serverBaseAddress)
        {
            _oldHome = Environment.GetEnvironmentVariable("HOME");
            _oldServer = Environment.GetEnvironmentVariable("TELNOREX_SERVER");
            Home = Path.Combine(Path.GetTempPath(), "telnorex-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("TELNOREX_SERVER", serverBaseAddress ?? ClosedPort);
        }

        public string Home { get; }

        /// <summary>
        /// A port on this machine that nothing listens on now.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The tests run in the device's locale (fr-FR), as ActivityThread.Launch sets it.
        /// </summary>
        [ModuleInitializer]
        internal static void UseDeviceLocale()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo("fr-FR");
        }

        public AndroidDevice.Device Device { get; private set; }

        /// <summary>
        /// Starts the app (MainActivity.OnCreate on the main looper) and waits until the UI settles.
        /// </summary>
        public TestHost Launch(string model = "SM-T580", int widthPixels = 1920, int heightPixels = 1200)
        {
            Device = AndroidDevice.Device.Start(new DeviceOptions { Model = model, Width = widthPixels, Height = heightPixels });
            return this;
        }

        /// <summary>
        /// Runs the action on the main looper, then waits until the UI settles.
        /// </summary>
        public void Run(Action action)
        {
            Looper.MainLooper.Send(action);
            AndroidDevice.Device.Settle();
        }

        /// <summary>
        /// Reads something on the main looper.
        /// </summary>
        public T Read<T>(Func<T> func)
        {
            return Looper.MainLooper.Send(func);
        }

        /// <summary>
        /// The page on screen (the shown page of the navigation, or the top modal page).
        /// </summary>
        public Page CurrentPage => Read(Screen.CurrentPage);

        /// <summary>
        /// The screen as the device prints it.
        /// </summary>
        public string ScreenText => Device.Show();

        /// <summary>
        /// Runs a device command (tap, type, pick, back, rotate, js, push, wait) and waits until
        /// the UI settles; returns the device's message, empty when it just worked.
        /// </summary>
        public string Execute(string command) => Device.Execute(command);

        /// <summary>
        /// Ends the app as the end of its process would: its services stop, a sync under way ends,
        /// its tokens are forgotten, its popups close (its timers stop at the next launch's Forms.Init).
        /// </summary>
        public void Dispose()
        {
            foreach (var service in Context.GetRunningServices())
                Android.App.Application.Context.StopService(new Intent(Android.App.Application.Context, service.GetType()));
            // A sync under way goes on after its service stops (GetAllData is not awaited): let it
            // end while the test's server still answers, then clear its flags as a process end would.
            var quiet = Stopwatch.StartNew();
            var limit = Stopwatch.StartNew();
            while (quiet.ElapsedMilliseconds < 1000 && limit.ElapsedMilliseconds < 10000)
            {
                if (Constants.IsServiceInstantaneousRunning || Constants.IsServiceAggregatedRunning || Constants.IsServiceAdvicesRunning)
                    quiet.Restart();
                Thread.Sleep(50);
            }
            Constants.IsServiceInstantaneousRunning = Constants.IsServiceAggregatedRunning = Constants.IsServiceAdvicesRunning = false;
            // The tokens go with the process too: a later test's start without a server must not
            // skip its login and sync with a token an earlier test's server gave.
            Constants.AuthenticationToken = Constants.LoginToken = null;
            Looper.MainLooper.Send(() =>
            {
                while (PopupNavigation.Instance.PopupStack.Count > 0)
                    PopupNavigation.Instance.PopAsync();
            });
            AndroidDevice.Device.Settle();
            Environment.SetEnvironmentVariable("HOME", _oldHome);
            Environment.SetEnvironmentVariable("TELNOREX_SERVER", _oldServer);
            try
            {
                Directory.Delete(Home, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

/*
 * Runs SolsatraService, BackgroundTimerService and view models against LocalServer instances,
 * chosen through the TELNOREX_SERVER environment variable that LocalBuilding.Use sets. Tests that
 * switch to another server point back at the shared one at the end. LocalBuilding's static
 * constructor prepares a temporary home folder, the SQLite file and a console log before any test
 * uses them, and Xamarin.Forms platform services when none are set. Tests wait for MessagingCenter
 * messages through Next, subscribed before the work starts, and bound each wait with Within or
 * Until so that a missing message fails instead of hanging.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using SQLite.Net;
using SQLite.Net.Platform.XamarinAndroid;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models;
using Telnorex.Server;
using Telnorex.Services;
using Telnorex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Telnorex.Tests
{
    /// <summary>
    /// The building API jobs, through SolsatraService, BackgroundTimerService and the view models,
    /// against stubs/Server on a free loopback port.
    /// </summary>
    public class SolsatraServiceTests
    {
        /// <summary>
        /// Each test begins pointed at the shared server, whatever an earlier test left.
        /// </summary>
        public SolsatraServiceTests()
        {
            LocalBuilding.Use(LocalBuilding.Server);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task LoginSetsTokensOnlyForTheRightClient(bool rightClient)
        {
            // Only the wrong-client case starts an edited server, whose first client has another
            // secret; using accepts the null resource in the other case.
            using (var server = rightClient ? null : LocalBuilding.StartEdited(d => d["clients"][0]["secret"] = "other-secret"))
            {
                if (server != null) LocalBuilding.Use(server);
                // The token is cleared first, so a refused login cannot pass on a token left by an
                // earlier test.
                Constants.LoginToken = null;

                var logged = await new SolsatraService().Login();

                Assert.Equal(rightClient, logged);
                Assert.Equal(rightClient, !string.IsNullOrEmpty(Constants.LoginToken));
                // On success the authentication token carries the "Bearer " scheme.
                if (rightClient) Assert.StartsWith("Bearer ", Constants.AuthenticationToken);
            }
            LocalBuilding.Use(LocalBuilding.Server);
        }

        [Fact]
        public async Task BackgroundSyncFillsTablesAndSendsMessages()
        {
            Assert.True(await new SolsatraService().Login());
            // Flags a first download after connection with nothing downloaded yet, and sets the
            // aggregate date to its minimum so the aggregates count as stale.
            Settings.IsFirstDownloadAfterConnection = true;
            Settings.IsAllDataDownloaded = false;
            Settings.DateTimeDownloadAggregated = DateTime.MinValue;
            var start = DateTime.Now;
            // Subscriptions are made before GetAllData starts, so no message sent during the sync
            // is missed.
            var refresh = LocalBuilding.Next<HomeEntity>("Home", "Refresh");
            // Only a FinishLoading message carrying true completes these two tasks.
            var instantsLoaded = LocalBuilding.Next<bool>("Instantaneous", "FinishLoading", loaded => loaded);
            var consumptionLoaded = LocalBuilding.Next<bool>("Consumption", "FinishLoading", loaded => loaded);
            var allData = LocalBuilding.Next<bool>("AllData", "Downloaded");

            new BackgroundTimerService().GetAllData();
            // "AllData"/"Downloaded" marks the end of the sync, and it must arrive within 120
            // seconds.
            await LocalBuilding.Within(allData, 120);

            Assert.Equal("3/5", (await refresh).LightText);
            Assert.True(instantsLoaded.IsCompleted);
            Assert.True(consumptionLoaded.IsCompleted);
            // The aggregate job must have cleared its running flag once done.
            Assert.False(Constants.IsServiceAggregatedRunning);
            var db = new DatabaseManagerService();
            Assert.Contains(db.GetConsumptionInstants(), i => i.SensorId == "data_comparaisonanneeglissante" && i.Value == "-4.2");
            Assert.Contains(db.GetBonusInstants(), i => i.SensorId == "data_bonus_euros" && i.Value == "7.5");
            Assert.Contains(db.GetCarbonFootprintInstants(), i => i.SensorId == "data_economies_batiment_co2");
            Assert.NotEmpty(db.GetBuildingInstants());
            Assert.NotEmpty(db.GetHousingInstants());
            Assert.Contains(db.GetSources(), s => s.Name == "power_lighting");
            Assert.NotEmpty(db.GetIntervalBySource("power_lighting"));
            var solsatra = new SolsatraService();
            Assert.Contains(solsatra.GetSavedDonutYearAggregate(), e => e.Name == "power_heating" && e.Total > 0);
            Assert.Contains(solsatra.GetSavedDonutMonthAggregate(), e => e.Name == "power_heating" && e.Total > 0);
            Assert.Contains(solsatra.GetSavedDonutWeekAggregate(), e => e.Name == "power_heating" && e.Total > 0);
            // Combo rows are dated by their period, the start of the server's bucket.
            Assert.Contains(solsatra.GetSavedComboYearAggregate("Tout"), e => e.Period == DateTime.Now.ToString("MMMM yyyy") && e.Value > 0);
            Assert.NotEmpty(solsatra.GetSavedComboMonthBuildingAggregate("Tout"));
            var advices = solsatra.GetSavedAdvices();
            // Three advice categories, with Ids 1 to 3, holding five advices in all.
            Assert.Equal(new[] { 1, 2, 3 }, advices.Select(c => c.Id).OrderBy(i => i));
            Assert.Equal(5, advices.Sum(c => c.Advices.Count));
            Assert.Equal("3/5", db.GetHomeEntity().LightText);
            Assert.True(Settings.DateTimeDownloadInstantaneous >= start);
            Assert.True(Settings.DateTimeDownloadAggregated >= start);
            Assert.True(Settings.DateTimeDownloadAdvices >= start);
            // The sync clears the first-download flag.
            Assert.False(Settings.IsFirstDownloadAfterConnection);
        }

        /// <summary>
        /// A stale instant download date refetches the instant tables; a fresh one keeps them.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task SyncRefetchesInstantsOnlyWhenStale(bool stale)
        {
            Assert.True(await new SolsatraService().Login());
            Settings.IsFirstDownloadAfterConnection = false;
            Settings.IsAllDataDownloaded = false;
            // Stale here means two days old; the other dates are set to now, so only the instant
            // date decides.
            Settings.DateTimeDownloadInstantaneous = stale ? DateTime.Now.AddDays(-2) : DateTime.Now;
            Settings.DateTimeDownloadAggregated = DateTime.Now;
            Settings.DateTimeDownloadAdvices = DateTime.Now;
            var db = new DatabaseManagerService();
            db.DeleteBonusInstants();
            // A marker row the server never sends survives only if the bonus instants are not
            // refetched.
            db.AddBonusInstant(new BonusInstantaneousEntity { SensorId = "marker", Value = "1", Date = DateTime.Now });
            var allData = LocalBuilding.Next<bool>("AllData", "Downloaded");

            new BackgroundTimerService().GetAllData();
            await LocalBuilding.Within(allData, 60);

            var sensors = db.GetBonusInstants().Select(i => i.SensorId).ToList();
            Assert.Equal(!stale, sensors.Contains("marker"));
            // A refetch replaces the table with the server's rows, so "data_bonus_euros" appears
            // exactly when the marker is gone.
            Assert.Equal(stale, sensors.Contains("data_bonus_euros"));
        }

        [Fact]
        public async Task StatesShowLightsShuttersRoomsAndPresence()
        {
            Assert.True(await new SolsatraService().Login());
            // The states screen reads colours from Application resources, so an Application is
            // made if none exists.
            LocalBuilding.EnsureApplication();
            var states = new StatesViewModel(null);

            states.OnAppearing();
            // Polls until presence is set, then stops the view model's data loop before the
            // asserts.
            await LocalBuilding.Until(() => states.PresenceValue != null, 30);
            states.StopDataLoop();

            // Lights on over lights, shutters closed over shutters: the same figures as Home.
            Assert.Equal("3/5", states.LightsValue);
            Assert.Equal("2/4", states.ShuttersValue);
            Assert.Equal("Pièce à vivre", states.MainRoomInfoText);
            // Expected texts are built with Math.Round and ToString in the current culture, so
            // 21.46 gives "21.5" under a culture that uses a dot for decimals.
            Assert.Equal(Math.Round(21.46, 1).ToString(), states.MainRoomValue);
            Assert.Contains(states.Rooms, r => r.RoomName == "Chambre 1" && r.Temperature == Math.Round(19.82, 1).ToString());
            Assert.DoesNotContain(states.Rooms, r => r.RoomName == "livingroom");
            Assert.Equal("Présence", states.PresenceValue);
        }

        [Fact]
        public async Task EmptyAnswerGivesDefaultTextsAndStoresNothing()
        {
            // The edited data has no appliances, sensors or consumption entries.
            using (var server = LocalBuilding.StartEdited(d => { d["appliances"] = new JsonArray(); d["sensors"] = new JsonObject(); d["consumption"] = new JsonObject(); }))
            {
                LocalBuilding.Use(server);
                var solsatra = new SolsatraService();
                Assert.True(await solsatra.Login());
                var db = new DatabaseManagerService();
                db.DeleteConsumptionInstants();

                // With no appliances, both counts read "0/0".
                Assert.Equal("0/0", await solsatra.GetLightsToString());
                Assert.Equal("0/0", await solsatra.GetShuttersToString());
                await solsatra.GetConsumptionInstants();
                // An empty consumption answer stores no rows in the freshly cleared table.
                Assert.Empty(db.GetConsumptionInstants());
            }
            LocalBuilding.Use(LocalBuilding.Server);
        }

        /// <summary>
        /// A type whose request fails stores nothing; the types after it are still stored.
        /// </summary>
        [Fact]
        public async Task FailedInstantTypeSkipsOnlyItself()
        {
            Assert.True(await new SolsatraService().Login());
            var db = new DatabaseManagerService();
            db.DeleteBonusInstants();
            // A bare HttpListener answers in place of LocalServer, so that a single instant type
            // can fail on its own.
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{TestHost.FreePort()}/");
                listener.Start();
                _ = Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        var context = await listener.GetContextAsync();
                        // The last URL segment is the requested type; it is echoed back as the
                        // SensorId, so the stored rows show which requests succeeded.
                        var type = context.Request.Url.Segments.Last();
                        // Only "data_economies_euros" gets status 500, with the same kind of body
                        // as the others.
                        context.Response.StatusCode = type == "data_economies_euros" ? 500 : 200;
                        var body = System.Text.Encoding.UTF8.GetBytes($"{{\"Instantaneous\":{{\"Results\":[{{\"SensorId\":\"{type}\",\"Value\":\"1\",\"TimeStamp\":\"2026-01-05T10:00:00\"}}]}}}}");
                        await context.Response.OutputStream.WriteAsync(body);
                        context.Response.Close();
                    }
                });
                // Points the service at the listener for this one call; the shared server is set
                // back after the using block.
                Environment.SetEnvironmentVariable("TELNOREX_SERVER", listener.Prefixes.First());

                await new SolsatraService().GetBonusInstants();
            }
            LocalBuilding.Use(LocalBuilding.Server);

            // The failing type is absent, while the two types requested with it are stored.
            Assert.Equal(new[] { "data_bonus_euros", "data_consommation_prochainpalier" }, db.GetBonusInstants().Select(i => i.SensorId).OrderBy(s => s));
        }

        /// <summary>
        /// A second login replaces the tokens on the client, and when the server no longer knows
        /// them (restarted), the probe's new access token is sent with the next requests.
        /// </summary>
        [Fact]
        public async Task RequestsGoOnAfterASecondLoginAndAfterTheServerForgetsTheTokens()
        {
            // Both servers use one port, so the restarted server has the same address but knows
            // none of the tokens issued before.
            var port = TestHost.FreePort();
            var solsatra = new SolsatraService();
            using (var server = LocalServer.Start(port, null))
            {
                LocalBuilding.Use(server);
                Assert.True(await solsatra.Login());
                // Logging in twice replaces the tokens, and the request after must still succeed.
                Assert.True(await solsatra.Login());
                Assert.Equal("3/5", await solsatra.GetLightsToString());
            }
            using (var restarted = LocalServer.Start(port, null))
            {
                LocalBuilding.Use(restarted);
                // The same service instance still holds the tokens from the stopped server.
                Assert.Equal("3/5", await solsatra.GetLightsToString());
            }
            LocalBuilding.Use(LocalBuilding.Server);
        }

        [Fact]
        public async Task AdviceRefreshFeedbacksAndAnimations()
        {
            var solsatra = new SolsatraService();
            Assert.True(await solsatra.Login());
            var db = new DatabaseManagerService();
            db.DeleteAdvices();
            db.DeleteAdvicesCategory();
            var built = new TaskCompletionSource<bool>();
            // The view model calls this callback, which completes built; the test waits on it for
            // up to 30 seconds.
            var advicesViewModel = new AdvicesViewModel(null, () => built.TrySetResult(true));

            advicesViewModel.RefreshCommand.Execute(null);
            await LocalBuilding.Within(built.Task, 30);
            var categories = advicesViewModel.GetSolsatraData();
            Assert.Equal(3, categories.Count);
            Assert.Contains(categories.SelectMany(c => c.Advices), a => a.Title == "Passez aux LED" && a.Type == "link");

            // A posted feedback must then be read back from the server's feedback list.
            Assert.True(await solsatra.PostFeedbackAsync(new Feedback { Message = "Le chauffage est trop fort", Date = DateTime.Now }));
            Assert.Contains((await solsatra.GetFeedbacks()).Feedbacks, f => f.Message == "Le chauffage est trop fort");

            var animations = (await solsatra.GetAnimations()).Animations;
            Assert.Equal(9, animations.Count);
            Assert.Contains(animations, a => a.Path.EndsWith("/chat_queue_1.mp4"));
        }
    }

    /// <summary>
    /// What the app's start would set up, done locally until TestHost exists: the home folder,
    /// DependencyService with the SQLite file and the log, and stubs/Server with TELNOREX_SERVER.
    /// </summary>
    internal static class LocalBuilding
    {
        /// <summary>
        /// Guards the lazy start of the shared server, since tests may reach it from several
        /// threads.
        /// </summary>
        private static readonly object Gate = new object();
        private static LocalServer _server;

        /// <summary>
        /// Runs once, before LocalBuilding is first used, so every test in the class finds the home
        /// folder, database and log ready.
        /// </summary>
        static LocalBuilding()
        {
            // A unique temp folder keeps this run's database apart from other runs.
            var home = Path.Combine(Path.GetTempPath(), "telnorex-f-" + Guid.NewGuid().ToString("N"));
            // With the app's own folder (~/Documents) as the device makes it: once an app has
            // started, its SqLiteConn keeps the database there.
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            // HOME now points at that folder, so paths built from it land in the temp tree.
            Environment.SetEnvironmentVariable("HOME", home);
            try
            {
                // Reading PlatformServices throws InvalidOperationException when none has been
                // set; only then does the catch install the proxy.
                _ = Device.PlatformServices;
            }
            catch (InvalidOperationException)
            {
                Device.PlatformServices = DispatchProxy.Create<IPlatformServices, AssembliesOnly>();
            }
            // Services registered by an earlier start are kept; these are added only where none
            // exists.
            if (DependencyService.Get<ISqLite>() == null)
            {
                DependencyService.RegisterSingleton<ISqLite>(new HomeSqLite(Path.Combine(home, "telnorex.db3")));
            }
            if (DependencyService.Get<ILogService>() == null)
            {
                DependencyService.RegisterSingleton<ILogService>(new ConsoleLog());
            }
        }

        /// <summary>
        /// Starts the shared server on first read, on a free port with a null data path, and
        /// returns that same server afterwards.
        /// </summary>
        public static LocalServer Server
        {
            get
            {
                lock (Gate)
                {
                    return _server ?? (_server = LocalServer.Start(TestHost.FreePort(), null));
                }
            }
        }

        /// <summary>
        /// Every later request goes to this server's base address.
        /// </summary>
        public static void Use(LocalServer server) => Environment.SetEnvironmentVariable("TELNOREX_SERVER", server.BaseAddress);

        /// <summary>
        /// A second server on a copy of the data file, changed by <paramref name="edit"/>.
        /// </summary>
        public static LocalServer StartEdited(Action<JsonNode> edit)
        {
            // Lines starting with // are dropped because JsonNode.Parse rejects comments by
            // default.
            var text = string.Join("\n", File.ReadAllLines(LocalServer.DefaultDataPath).Where(l => !l.TrimStart().StartsWith("//")));
            var data = JsonNode.Parse(text);
            edit(data);
            var path = Path.Combine(Path.GetTempPath(), "telnorex-f-data-" + Guid.NewGuid().ToString("N") + ".json");
            // The edited JSON is written to a unique temp file, and a new server on a free port
            // serves it.
            File.WriteAllText(path, data.ToJsonString());
            return LocalServer.Start(TestHost.FreePort(), path);
        }

        /// <summary>
        /// The next MessagingCenter message sent by <paramref name="sender"/> under
        /// <paramref name="message"/> whose argument passes <paramref name="accept"/>.
        /// </summary>
        public static Task<T> Next<T>(string sender, string message, Func<T, bool> accept = null)
        {
            // Continuations run asynchronously, so an awaiting test does not resume inside the
            // MessagingCenter send.
            var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // A fresh object per call, so unsubscribing removes only this subscription.
            var subscriber = new object();
            MessagingCenter.Subscribe<string, T>(subscriber, message, (s, args) =>
            {
                // Messages from other senders, or whose argument fails accept, leave the
                // subscription in place.
                if (s != sender || (accept != null && !accept(args))) return;
                // Unsubscribes on the first match, so the task completes once and later messages
                // are ignored.
                MessagingCenter.Unsubscribe<string, T>(subscriber, message);
                received.TrySetResult(args);
            });
            return received.Task;
        }

        public static async Task Within(Task task, int seconds)
        {
            // Fails unless task finishes first; the delay is left running and task is not
            // cancelled.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(seconds))));
        }

        public static async Task Until(Func<bool> condition, int seconds)
        {
            // Checks the condition every 100 ms until it holds or the deadline passes; the final
            // assert checks it once more.
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end) await Task.Delay(100);
            Assert.True(condition());
        }

        /// <summary>
        /// An application holding the colours the states screen reads.
        /// </summary>
        public static void EnsureApplication()
        {
            // An existing Application is left untouched, its resources included.
            if (Application.Current != null) return;
            if (DependencyService.Get<ISystemResourcesProvider>() == null)
            {
                // The resources provider is registered before the Application is created, and only
                // if none is registered already.
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new NoSystemResources());
            }
            Application.Current = new Application();
            Application.Current.Resources["GreenColor"] = Color.Green;
            Application.Current.Resources["OrangeColor"] = Color.Orange;
        }

        private class HomeSqLite : ISqLite
        {
            private readonly string _path;

            public HomeSqLite(string path) => _path = path;

            /// <summary>
            /// Opens a new connection to the same file on every call.
            /// </summary>
            public SQLiteConnection GetConnection() => new SQLiteConnection(new SQLitePlatformAndroid(), _path);
        }

        private class ConsoleLog : ILogService
        {
            public void WriteLog(string log) => Console.WriteLine(log);
        }

        private class NoSystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Returns a new, empty dictionary on every call.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// Implements IPlatformServices through a proxy that handles only assembly listing and
        /// main-thread dispatch.
        /// </summary>
        public class AssembliesOnly : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // GetAssemblies returns every assembly loaded in the current domain.
                if (targetMethod.Name == nameof(IPlatformServices.GetAssemblies)) return AppDomain.CurrentDomain.GetAssemblies();
                // Main-thread work runs at once, on the calling thread, inside Invoke.
                if (targetMethod.Name == nameof(IPlatformServices.BeginInvokeOnMainThread)) ((Action)args[0])();
                // Any other member returns its type's default: a zeroed value for value types, and
                // null for reference types and void.
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }
    }
}

/*
 * Tests the states, advices and remarks pages through the device's commands. A LocalServer runs on
 * a private copy of its data file, and EditableServer rewrites that copy mid-test so that the next
 * fetch sees new values. Tests log in with SolsatraService before opening a page. Open pushes
 * pages on the main looper, and Until polls for updates that arrive asynchronously. The host's
 * using sits inside the server's, so the host is disposed first; its Dispose waits for syncs under
 * way while the server still answers, and the server stops after that.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Plugin.MediaManager;
using Rg.Plugins.Popup.Services;
using Telnorex.Commons;
using Telnorex.Server;
using Telnorex.Services;
using Telnorex.ViewModels;
using Telnorex.Views;
using Xamarin.Forms;
using Xunit;

namespace Telnorex.Tests
{
    /// <summary>
    /// States, advices with their preview, and remarks, through the pages on the device, against
    /// stubs/Server on a free loopback port.
    /// </summary>
    public class StatesAdvicesFeedbacksTests
    {
        /// <summary>
        /// Device model names that the theories pass to Launch, so each page is checked on both
        /// models.
        /// </summary>
        private const string Tablet = "SM-T580";
        private const string Caldabex = "Caldabex Panel";

        [Fact]
        public async Task StatesPageShowsServerValuesFollowsChangesAndStopsWhenLeft()
        {
            using (var server = new EditableServer())
            using (var host = new TestHost(server.Server.BaseAddress).Launch())
            {
                // Logs in against the test server before the page opens, so the page's fetches run
                // with a login.
                Assert.True(await new SolsatraService().Login());
                var page = Open(host, () => new StatesPage());
                var states = (StatesViewModel)page.BindingContext;

                // Waits up to 20 seconds, because the first values arrive from an asynchronous
                // fetch.
                await Until(() => host.ScreenText.Contains("Présence"), 20);
                var screen = host.ScreenText;
                Assert.Contains("Pièce à vivre", screen);
                // Under the fr-FR culture set at module load, Math.Round(21.46, 1) gives 21.5,
                // which prints as "21,5".
                Assert.Contains(Math.Round(21.46, 1).ToString(), screen);
                Assert.Contains("Chambre 1", screen);
                Assert.Contains("Dernière mise à jour", screen);

                // Both edits change only the data file; the page must pick them up on its own
                // periodic refresh.
                server.Replace("\"temperature\": 21.46", "\"temperature\": 23.04");
                server.Replace("\"room\": \"bedroom1\", \"state\": \"off\"", "\"room\": \"bedroom1\", \"state\": \"on\"");
                // The new temperature shows as "23,0", and the count must move to 4/5 after the
                // bedroom's state changes.
                await Until(() => host.ScreenText.Contains(Math.Round(23.04, 1).ToString()) && host.ScreenText.Contains("4/5"), 20);

                host.Execute("back");
                server.Replace("\"temperature\": 23.04", "\"temperature\": 25.04");
                // Waits one refresh period plus a 3-second margin after leaving the page. The view
                // model still holding 23,0 proves that its refresh stopped.
                await Task.Delay(Constants.MillisecondsDelayToRefreshState + 3000);
                Assert.Equal(Math.Round(23.04, 1).ToString(), states.MainRoomValue);
            }
        }

        [Fact]
        public async Task StatesWithoutDataShowUnknownAndQuestionMark()
        {
            using (var host = new TestHost().Launch())
            {
                // With no login token and the server pointed at a closed port, every fetch comes
                // back without data.
                Constants.LoginToken = null;
                var states = (StatesViewModel)Open(host, () => new StatesPage()).BindingContext;

                // Rooms turning non-null marks the end of the fetch, after which the defaults can
                // be checked.
                await Until(() => states.Rooms != null, 20);
                Assert.Equal(("0/0", "0/0"), (states.LightsValue, states.ShuttersValue));
                Assert.Equal(("Inconnu", "?"), (states.MainRoomInfoText, states.MainRoomValue));
                // Even without data the list holds exactly one placeholder room.
                var room = Assert.Single(states.Rooms);
                Assert.Equal(("Inconnu", "?"), (room.RoomName, room.Temperature));
                host.Execute("back");
            }
        }

        /// <summary>
        /// Fresh advices are shown at once; stale ones keep the spinner until the download is done.
        /// A tap on a tile opens its preview; the cross or the back key closes it. A pull refreshes.
        /// </summary>
        [Theory]
        [InlineData(Tablet, false)]
        [InlineData(Caldabex, false)]
        [InlineData(Tablet, true)]
        public async Task AdvicesShowCategoriesAndTilesAndPreviewOpensAndCloses(string model, bool stale)
        {
            using (var server = new EditableServer())
            using (var host = new TestHost(server.Server.BaseAddress).Launch(model))
            {
                Assert.True(await new SolsatraService().Login());
                // As the background sync does: the old rows go first (which also makes the tables).
                new DatabaseManagerService().DeleteAdvices();
                new DatabaseManagerService().DeleteAdvicesCategory();
                // Fills the database from the server before the page opens.
                await new SolsatraService().GetAdvices();
                // The download time decides the case: ten days back makes the data stale, and now
                // makes it fresh.
                Settings.DateTimeDownloadAdvices = stale ? DateTime.Now.AddDays(-10) : DateTime.Now;
                Open(host, () => new AdvicesPage());

                if (stale)
                {
                    Assert.Contains("(chargement…)", host.ScreenText);
                    Assert.DoesNotContain("Baissez d'un degré", host.ScreenText);
                    // Sends the message that a finished download would send, on the main looper,
                    // so the spinner gives way to the tiles.
                    host.Run(() => MessagingCenter.Send("Advices", "FinishLoading", true));
                }
                var screen = host.ScreenText;
                Assert.DoesNotContain("(chargement…)", screen);
                Assert.Contains("1 Chauffage", screen);
                Assert.Contains("2 Éclairage", screen);
                Assert.Contains("Baissez d'un degré", screen);

                // Counts the player's StatusChanged handlers before the preview opens. After it
                // closes, the count must be the same again.
                var handlers = StatusChangedHandlers();
                // An empty reply means the device ran the command.
                Assert.Equal("", host.Execute("tap Baissez d'un degré"));
                // The preview must be the top popup on the stack.
                var popup = Assert.IsType<PreviewAdvicePopup>(PopupNavigation.Instance.PopupStack.Last());
                Assert.Contains("Un degré de moins", host.ScreenText);
                Assert.True(CrossMediaManager.Current.MediaQueue.Repeat);

                Assert.Equal("", host.Execute("tap CloseCross"));
                // After closing, that popup must no longer be on the stack at all.
                Assert.DoesNotContain(popup, PopupNavigation.Instance.PopupStack);
                // The closed preview no longer listens to the shared player.
                Assert.Equal(handlers, StatusChangedHandlers());

                // The back key closes the preview first, then leaves the page. Every preview loops.
                host.Execute("tap Baissez d'un degré");
                Assert.True(CrossMediaManager.Current.MediaQueue.Repeat);
                // With a preview open, the back key only empties the popup stack, and the list
                // stays on screen.
                host.Execute("back");
                Assert.Empty(PopupNavigation.Instance.PopupStack);
                Assert.Contains("Baissez d'un degré", host.ScreenText);

                // A pull on the list brings in a category added on the server.
                server.Replace("{ \"category\": \"3 Eau chaude\"", "{ \"category\": \"4 Cuisine\", \"advices\": [ { \"id\": 6, \"title\": \"Couvrez vos casseroles\", \"type\": \"link\", \"media\": \"c.html\", \"image\": \"c.png\" } ] }, { \"category\": \"3 Eau chaude\"");
                // The pull reloads from the server, whose data file now holds the new category
                // ahead of the third one.
                Assert.Equal("", host.Execute("pull Baissez d'un degré"));
                Assert.Contains("4 Cuisine", host.ScreenText);
                Assert.Contains("Couvrez vos casseroles", host.ScreenText);
                Assert.DoesNotContain("(actualisation…)", host.ScreenText);

                // With the server out of reach, a pull ends its spinner and keeps the tiles.
                Environment.SetEnvironmentVariable("TELNOREX_SERVER", $"http://127.0.0.1:{TestHost.FreePort()}/");
                // TELNOREX_SERVER was just pointed at a free port with nothing listening, so this
                // pull must fail. Its spinner must still end and the tiles stay.
                Assert.Equal("", host.Execute("pull Baissez d'un degré"));
                Assert.DoesNotContain("(actualisation…)", host.ScreenText);
                Assert.Contains("Couvrez vos casseroles", host.ScreenText);

                host.Execute("back");
                Assert.DoesNotContain("Baissez d'un degré", host.ScreenText);
                // After leaving the page nothing on screen can be pulled, and the device answers
                // with that message instead of an empty string.
                Assert.Equal("rien à tirer à l'écran", host.Execute("pull"));
            }
        }

        [Theory]
        [InlineData(Tablet)]
        [InlineData(Caldabex)]
        public async Task RemarkTypedAndSentShowsInListAndReachesServer(string model)
        {
            using (var server = new EditableServer())
            using (var host = new TestHost(server.Server.BaseAddress).Launch(model))
            {
                Assert.True(await new SolsatraService().Login());
                Open(host, () => new FeedbacksPage());
                // Putting the model in the text keeps each run's remark distinct in the server's
                // recorded feedbacks.
                var message = "La porte du hall grince " + model;

                // The quoted placeholder picks the entry field; the rest of the command is the
                // text typed into it.
                Assert.Equal("", host.Execute($"type \"Écrivez votre remarque\" {message}"));
                Assert.Equal("", host.Execute("tap Envoyer"));

                // A sent remark shows in the list with today's date in dd/MM/yyyy form, after the
                // send completes asynchronously.
                await Until(() => host.ScreenText.Contains("- " + DateTime.Now.ToString("dd/MM/yyyy")), 20);
                Assert.Contains(message, host.ScreenText);
                // Checks the server side as well: some recorded feedback must contain the message.
                Assert.Contains(server.Server.Feedbacks, f => f.Contains(message));
                host.Execute("back");
            }
        }

        /// <summary>
        /// The lambda assigns the page while it runs on the main looper. Run then waits for the UI
        /// to settle, so the pushed page is returned already on screen.
        /// </summary>
        private static Page Open(TestHost host, Func<Page> create)
        {
            Page page = null;
            host.Run(() => Application.Current.MainPage.Navigation.PushAsync(page = create()));
            return page;
        }

        /// <summary>
        /// The handlers on the shared player's StatusChanged.
        /// </summary>
        private static int StatusChangedHandlers() =>
            (CrossMediaManager.Current.GetType().GetField("StatusChanged", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(CrossMediaManager.Current) as Delegate)?.GetInvocationList().Length ?? 0;

        /// <summary>
        /// Polls every 200 ms until the condition holds or the time runs out; 20 seconds allows
        /// about 100 polls. The last check is an assertion, so a timeout fails the test.
        /// </summary>
        private static async Task Until(Func<bool> condition, int seconds)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
                await Task.Delay(200);
            Assert.True(condition());
        }

        /// <summary>
        /// stubs/Server on a copy of its data file that a test may change while it runs.
        /// </summary>
        private sealed class EditableServer : IDisposable
        {
            /// <summary>
            /// A random name gives each server its own data file, so edits in one test never reach
            /// another.
            /// </summary>
            private readonly string _path = Path.Combine(Path.GetTempPath(), "telnorex-g3-" + Guid.NewGuid().ToString("N") + ".json");

            public EditableServer()
            {
                // Copies the default data so that Replace never alters the shared file.
                File.Copy(LocalServer.DefaultDataPath, _path);
                // Port 0 lets the system pick a free loopback port. The listener stops at once so
                // the server can bind that same port.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                Server = LocalServer.Start(port, _path);
            }

            public LocalServer Server { get; }

            /// <summary>
            /// Asserts the old text is present first, so a pattern that no longer matches fails the
            /// test instead of changing nothing. Every occurrence is replaced.
            /// </summary>
            public void Replace(string oldText, string newText)
            {
                var text = File.ReadAllText(_path);
                Assert.Contains(oldText, text);
                File.WriteAllText(_path, text.Replace(oldText, newText));
            }

            public void Dispose()
            {
                // The server stops before its data file is deleted.
                Server.Dispose();
                File.Delete(_path);
            }
        }
    }
}

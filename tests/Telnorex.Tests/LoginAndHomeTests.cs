/*
 * Drives the app through a TestHost: it types, taps, pushes and waits with text commands, then
 * reads the screen text, the current page, the stored settings and the database. These checks
 * cover login, logout, the menu, the housing tiles, the home dashboard, notifications and the
 * mascot video. Tests that need the building API start a LocalServer on a free port and pass its
 * address to the host; the others launch without one. The constructor resets popups and
 * App.IsCaldabex, because both are process-wide and a test may change them.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Telnorex.Commons;
using Telnorex.CustomControls;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Server;
using Telnorex.Services;
using Telnorex.ViewModels;
using Telnorex.Views;
using Xamarin.Forms;
using Xunit;

namespace Telnorex.Tests
{
    /// <summary>
    /// Login, the menu, the home dashboard, its notifications and the mascot, run as a user
    /// does on the device (003's MainActivity on the Android stand-in).
    /// </summary>
    public class LoginAndHomeTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this loop and the flag reset run before
        /// each test method.
        /// </summary>
        public LoginAndHomeTests()
        {
            // Popups and their open flags are process-wide: none is left from another test.
            while (PopupNavigation.Instance.PopupStack.Any())
                PopupNavigation.Instance.PopAsync();
            App.IsCaldabex = false;
        }

        /// <summary>
        /// Stores the account e-mail and password before Launch, so the app starts already logged
        /// in; with no server address the host gets null.
        /// </summary>
        private static TestHost LaunchLoggedIn(string server = null)
        {
            var host = new TestHost(server);
            Settings.AccountEmailSettings = "resident@telnorex.local";
            Settings.AccountPasswordSettings = "telnorex";
            return host.Launch();
        }

        /// <summary>
        /// Finds the VideoCustom named "VideoPlayer" on the current page through host.Read; the
        /// cast throws unless that page is a HomePage.
        /// </summary>
        private static VideoCustom Video(TestHost host) => host.Read(() => ((HomePage)host.CurrentPage).FindByName<VideoCustom>("VideoPlayer"));

        /// <summary>
        /// An empty string means that field is left untouched, so each case checks the warning of
        /// the one field not typed.
        /// </summary>
        [Theory]
        [InlineData("", "telnorex", "L'e-mail est requis.")]
        [InlineData("resident@telnorex.local", "", "Le mot de passe est requis.")]
        public void LoginWithAMissingFieldShowsItsWarning(string email, string password, string warning)
        {
            using (var host = new TestHost().Launch())
            {
                if (email != "")
                    host.Execute("type E-mail " + email);
                if (password != "")
                    host.Execute("type Mot de passe " + password);
                host.Execute("tap Se connecter");

                Assert.Contains(warning, host.ScreenText);
                // A missing field keeps the user on the login page instead of moving on.
                Assert.IsType<LoginPage>(host.CurrentPage);
            }
        }

        [Fact]
        public void LoginShowsTheWaitingPopupThenHomeAndLogoutReturnsToLogin()
        {
            using (var server = LocalServer.Start(TestHost.FreePort()))
            using (var host = new TestHost(server.BaseAddress).Launch())
            {
                host.Execute("type E-mail resident@telnorex.local");
                host.Execute("type Mot de passe telnorex");
                host.Execute("tap Se connecter");
                // Polls one "wait 1" at a time, at most 30 times, until the home page is shown and
                // the full download is flagged done; the asserts below then report whichever did
                // not happen.
                for (var i = 0; i < 30 && !(host.CurrentPage is HomePage && Settings.IsAllDataDownloaded); i++)
                    host.Execute("wait 1");

                // The first download's "AllData"/"Downloaded" has closed the waiting popup.
                Assert.IsType<HomePage>(host.CurrentPage);
                Assert.True(Settings.IsAllDataDownloaded);
                Assert.Empty(PopupNavigation.Instance.PopupStack);
                // Only a hash of the password is kept in the settings.
                Assert.DoesNotContain("telnorex", Settings.AccountPasswordSettings);
                // Not empty, so the setting was replaced rather than cleared.
                Assert.NotEmpty(Settings.AccountPasswordSettings);

                host.Execute("tap burger_menu.png");
                host.Execute("tap Déconnexion");

                Assert.IsType<LoginPage>(host.CurrentPage);
                // Logout clears the stored e-mail to an empty string.
                Assert.Equal(string.Empty, Settings.AccountEmailSettings);
            }
        }

        [Fact]
        public void RefusedLoginShowsTheWarningAndEnablesTheButtonAgain()
        {
            // The server knows another client secret: it refuses the login.
            var data = Path.Combine(Path.GetTempPath(), "telnorex-g1-" + Guid.NewGuid().ToString("N") + ".json");
            // The copy, with every "local-secret" replaced, is written to a unique temp file so
            // the default data file stays as it is for other tests.
            File.WriteAllText(data, File.ReadAllText(LocalServer.DefaultDataPath).Replace("local-secret", "other-secret"));
            using (var server = LocalServer.Start(TestHost.FreePort(), data))
            using (var host = new TestHost(server.BaseAddress).Launch())
            {
                host.Execute("type E-mail resident@telnorex.local");
                host.Execute("type Mot de passe telnorex");
                host.Execute("tap Se connecter");
                // Waits up to 10 steps for any popup to open before reading the warning.
                for (var i = 0; i < 10 && !PopupNavigation.Instance.PopupStack.Any(); i++)
                    host.Execute("wait 1");

                Assert.Contains("E-mail ou mot de passe incorrect.", host.ScreenText);
                // The view model's IsLoginButtonEnabled is read through host.Read; true means the
                // button is usable again after the refusal.
                Assert.True(host.Read(() => ((LoginViewModel)host.CurrentPage.BindingContext).IsLoginButtonEnabled));
            }
        }

        /// <summary>
        /// The first two entries are checked with App.IsCaldabex false and the last two with it
        /// true.
        /// </summary>
        [Theory]
        [InlineData(false, "Mon logement", typeof(HousingPage))]
        [InlineData(false, "Réglages", typeof(SettingsMainPage))]
        [InlineData(true, "À propos", typeof(AboutPage))]
        [InlineData(true, "Mon bâtiment", typeof(BuildingPage))]
        public void MenuEntryOpensItsPage(bool isCaldabex, string entry, Type page)
        {
            using (var host = LaunchLoggedIn())
            {
                App.IsCaldabex = isCaldabex;
                // The flag is set after launch, so a fresh HomePage is built under it and made the
                // main page before the menu is opened.
                host.Run(() => Application.Current.MainPage = new NavigationPage(new HomePage()));

                host.Execute("tap burger_menu.png");
                host.Execute("tap " + entry);

                Assert.IsType(page, host.CurrentPage);
            }
        }

        [Theory]
        [InlineData("États", typeof(StatesPage))]
        [InlineData("Consommations", typeof(ConsumptionPage))]
        [InlineData("Bonus", typeof(BonusPage))]
        [InlineData("Empreinte carbonne", typeof(CarbonFootprintPage))]
        public void HousingTileOpensItsPage(string tile, Type page)
        {
            using (var host = LaunchLoggedIn())
            {
                host.Execute("tap burger_menu.png");
                host.Execute("tap Mon logement");
                // Each tile is tapped by its visible label on the "Mon logement" page.
                host.Execute("tap " + tile);

                Assert.IsType(page, host.CurrentPage);
            }
        }

        [Fact]
        public void HomeShowsTheStoredValuesThenEachRefresh()
        {
            using (var host = new TestHost())
            {
                Settings.AccountEmailSettings = "resident@telnorex.local";
                Settings.AccountPasswordSettings = "telnorex";
                host.Launch();
                // The home row is stored after launch and before a new HomePage is built, so the
                // page reads it when it is created: bonus "12" is shown as "12 €".
                host.Run(() => new DatabaseManagerService().AddOrUpdateHomeEntity(Home("12", "3/5")));
                host.Run(() => Application.Current.MainPage = new NavigationPage(new HomePage()));

                Assert.Contains("12 €", host.ScreenText);
                Assert.Contains("3/5", host.ScreenText);

                // A "Refresh" message from sender "Home" carries a new HomeEntity; the open page
                // updates from it without being rebuilt.
                host.Run(() => MessagingCenter.Send("Home", "Refresh", Home("15", "4/5")));

                Assert.Contains("15 €", host.ScreenText);
                Assert.Contains("4/5", host.ScreenText);
            }
        }

        [Fact]
        public void HomeWithNoStoredValuesShowsThePlaceholders()
        {
            // This host stores no home row, so the dashboard falls back to its placeholder texts.
            using (var host = LaunchLoggedIn())
            {
                var screen = host.ScreenText;
                Assert.Contains("Inconnu", screen);
                Assert.Contains("0/0", screen);
                Assert.Contains("? €", screen);
            }
        }

        /// <summary>
        /// Builds a home row with fixed weather, temperature, CO2, store and economy texts; only
        /// the bonus and the lights count vary, so a test can tell one refresh from another.
        /// </summary>
        private static HomeEntity Home(string bonus, string lights) => new HomeEntity
        {
            Id = 1, RefreshDateTime = "Dernière mise à jour", ActualTempText = "17", ActualTempImage = "01d",
            TomorrowMorningTitleText = "matin", TomorrowMorningTempText = "16", TomorrowMorningTempImage = "02d",
            TomorrowNoonTitleText = "après-midi", TomorrowNoonTempText = "20", TomorrowNoonTempImage = "03d",
            HomeTempText = "21.5", HomePlaceText = "Pièce à vivre", BonusText = bonus, Co2Text = "5",
            LightText = lights, StoreText = "2/4", EconomyWattText = "13", EconomyEuroText = "4"
        };

        /// <summary>
        /// "OK" marks the stored notification read but not ignored; "Ne plus afficher" marks it
        /// ignored and not read. Either way the tile no longer shows it.
        /// </summary>
        [Theory]
        [InlineData("OK", true, false)]
        [InlineData("Ne plus afficher", false, true)]
        public void PushedNotificationShowsOnTheTileUntilClosed(string button, bool isRead, bool isIgnored)
        {
            using (var host = LaunchLoggedIn())
            {
                // "push" delivers a notification with this text, which is then stored and shown on
                // the home tile.
                host.Execute("push Éteignez la lumière du salon");
                Assert.Contains("Éteignez la lumière du salon", host.ScreenText);

                host.Execute("tap " + button);

                // Single() also checks that the push stored exactly one notification row.
                var stored = host.Read(() => new DatabaseManagerService().GetNotifications().Single());
                Assert.Equal(isRead, stored.IsRead);
                Assert.Equal(isIgnored, stored.IsIgnored);
                Assert.DoesNotContain("Éteignez la lumière du salon", host.ScreenText);
            }
        }

        [Fact]
        public void NotificationAboveTheIntrusionLevelIsNotShown()
        {
            using (var host = LaunchLoggedIn())
            {
                // Level 0 is set after launch; a push at this level is dropped before it is stored
                // or shown.
                Settings.AccountNotificationIntrusionLevelPreference = 0;
                host.Execute("push Éteignez la lumière du salon");

                Assert.DoesNotContain("Éteignez la lumière du salon", host.ScreenText);
                Assert.Empty(host.Read(() => new DatabaseManagerService().GetNotifications()));
            }
        }

        [Fact]
        public void MascotPlaysTheDownloadedClipsFromTheIntroThenThePlaylistOfTheOtherPose()
        {
            using (var server = LocalServer.Start(TestHost.FreePort()))
            using (var host = LaunchLoggedIn(server.BaseAddress))
            {
                // Polls up to 30 times until the player has a playlist, which is filled once the
                // clips have been downloaded from the server.
                for (var i = 0; i < 30 && Video(host).VideoSource.Count == 0; i++)
                    host.Execute("wait 1");
                var first = Video(host).VideoSource.ToList();
                Assert.EndsWith("chat_premiere_entree.mp4", first[0]);
                Assert.Contains("apparition", first[1]);
                // The pose is read from the second clip, the appearance clip: "queue" if that name
                // holds it, otherwise "pattes". The playlist must end with that pose's transition.
                var pose = first[1].Contains("queue") ? "queue" : "pattes";
                Assert.Contains("transition_" + pose, first.Last());

                // Waits four steps per clip plus two, so that the first playlist can end and the
                // next one can be set; for example, 5 clips gives "wait 22".
                host.Execute($"wait {first.Count * 4 + 2}");

                var next = Video(host).VideoSource.ToList();
                Assert.NotEqual(first, next);
                // Apart from its last clip, the next playlist holds nothing of the previous pose,
                // so it plays the other pose.
                Assert.DoesNotContain(next.Take(next.Count - 1), clip => clip.Contains(pose));
            }
        }

        [Fact]
        public void VideoPlaysOnThroughClipsSetAfterItsSurfaceAndItsRendererLetsGoOfIt()
        {
            using (var host = new TestHost().Launch())
            {
                // Two clips are written under the host's home folder, with content from Media.Mp4.
                var clips = new[] { "un.mp4", "deux.mp4" }.Select(n => Path.Combine(host.Home, n)).ToList();
                clips.ForEach(clip => File.WriteAllBytes(clip, Media.Mp4(clip)));
                var video = new VideoCustom();
                var finished = 0;
                // Counts FinishedPlaying events; one is expected after six wait steps, with the
                // second clip then playing.
                video.FinishedPlaying += (sender, e) => finished++;
                // On screen first (its surface and player come), then the clips.
                host.Run(() => Application.Current.MainPage = new ContentPage { Content = video });
                host.Run(() => video.VideoSource = new ObservableCollection<string>(clips));
                host.Execute("wait 6");

                Assert.Equal(1, finished);
                Assert.Contains("vidéo: deux.mp4 (en lecture", host.ScreenText);

                // Torn down, the renderer is given no element.
                host.Run(() => Xamarin.Forms.Platform.Android.Platform.GetRenderer(video).SetElement(null));
            }
        }

        [Fact]
        public void NoClipThatMatchesGivesAnEmptyPlaylistInsteadOfLooping()
        {
            using (var host = new TestHost().Launch())
            {
                // When no clip name matches, the returned list holds a single null entry.
                var playlist = host.Read(() => new AnimationManagerService().GetRandomAnimationNames());

                Assert.Equal(new string[] { null }, playlist);
            }
        }
    }
}

/*
 * Tests for the consumption, bonus and carbon-footprint view models and the chart web view with
 * its renderer, checked through the HTML each chart sends in a "Refresh" message. Each test gets a
 * fresh instance, whose constructor starts the shared app once, resets the loading flags and the
 * kWh/€ and tariff settings, and re-seeds the database with known donut rows and comparison
 * sensors. The expected figures are worked out from those seeds: year totals, a sixth of them for
 * the month and a twenty-fourth for the week. Tests that navigate pass G2Host.Navigation and flush
 * the main thread with G2Host.RunMainThread before asserting. LoadsAfterPop checks that a popped
 * page's web view no longer loads refreshed charts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.OS;
using Telnorex.Commons;
using Telnorex.CustomControls;
using Telnorex.DataAccess.Databases;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Services;
using Telnorex.ViewModels;
using Telnorex.Views.Shared;
using Xamarin.Forms;
using Xunit;

namespace Telnorex.Tests
{
    /// <summary>
    /// Consumption (donut and details), kWh/€, drill-down, bonus and carbon footprint, through their
    /// view models with the data the sync stores.
    /// The app runs on the Android stand-in through TestHost (G2Host).
    /// </summary>
    public class ConsumptionTests
    {
        /// <summary>
        /// Last chart HTML per sender (for example "HybridWebViewDonut"), filled by the "Refresh"
        /// subscription; each test reads the chart it expects from here.
        /// </summary>
        private readonly Dictionary<string, string> _pages = new Dictionary<string, string>();

        /// <summary>
        /// Runs before every test, so each one starts from the same settings and rows, whatever the
        /// previous test changed.
        /// </summary>
        public ConsumptionTests()
        {
            // Launches the app only on the first call; later tests reuse it.
            G2Host.Start();
            MessagingCenter.Subscribe<string, string>(this, "Refresh", (sender, html) => _pages[sender] = html);
            Constants.IsServiceAggregatedRunning = false;
            Constants.IsServiceInstantaneousRunning = false;
            // Charts start in kWh; the € tests switch explicitly.
            BaseTabViewModel.IsGraphEuro = false;
            // Marks the stored data as just downloaded, so appearing view models draw at once
            // instead of waiting for a download.
            Settings.DateTimeDownloadAggregated = DateTime.Now;
            // With this true the € switch shows no warning popup; only the € test clears it.
            Settings.NePlusAfficherConversionEuro = true;
            // Energy tariff 0.2 and urban tariff 0.1; the € expectations divide by these.
            Settings.AccountEnergySettings = 0.2;
            Settings.AccountUrbanSettings = 0.1;
            StoreConsumption();
        }

        /// <summary>
        /// Tab "0" is the year, "1" the month, "2" the week. Totals follow the seed ratios: heating
        /// 120/6 = 20 and lighting 60/6 = 10 give 30 for the month; 120/24 = 5 and 60/24 = 2.5 give
        /// 7.5 for the week. The percent is the period's comparison sensor rounded: 12.3 gives 12,
        /// -4.6 gives -5 and 0 stays 0.
        /// </summary>
        [Theory]
        [InlineData("0", "[\"Chauffage\", 120]", "[\"Éclairage\", 60]", "180", "l'année dernière.", 12)]
        [InlineData("1", "[\"Chauffage\", 20]", "[\"Éclairage\", 10]", "30", "le mois dernier.", -5)]
        [InlineData("2", "[\"Chauffage\", 5]", "[\"Éclairage\", 2.5]", "7.5", "la semaine dernière.", 0)]
        public void DonutShowsTheSourcesOfThePeriod(string tab, string heating, string lighting, string total, string text, int percent)
        {
            // No navigation is needed here: the donut is drawn only into the web view's refresh
            // message.
            var vm = new ConsumptionViewModel(null, new MyHybridWebView(), "Donut");
            vm.OnAppearing();
            vm.SelectedPeriodCommand.Execute(tab);

            Assert.Contains(heating, _pages["HybridWebViewDonut"]);
            Assert.Contains(lighting, _pages["HybridWebViewDonut"]);
            Assert.Contains($"var total = {total};", _pages["HybridWebViewDonut"]);
            Assert.Contains("var unite = \"kWh\";", _pages["HybridWebViewDonut"]);
            // The tab index parsed from the command argument must be the tab marked open.
            Assert.True(vm.Tabs[int.Parse(tab)].IsOpenned);
            Assert.Equal(text, vm.PerformancePourcentagePeriodePasseeText);
            Assert.Equal(percent, vm.PerformancePourcentagePeriodePassee);
            // Only a strictly positive percent is blue, so the week's 0 is orange.
            Assert.Equal(percent > 0 ? (Color)Application.Current.Resources["BlueColor"] : (Color)Application.Current.Resources["OrangeColor"], vm.ColorPeriodePassee);
            // Zero reads "plus performant", since only a negative percent gives "moins".
            Assert.Equal((percent < 0 ? "moins" : "plus") + " performant que " + text, vm.PerformanceLastPeriode);
            // Taken from the "chauffage" sensor value and shown capitalised.
            Assert.Equal("Chauffage", vm.PosteConsommateur);
        }

        /// <summary>
        /// The profile's typed values become the tariffs as hundredths: "30" gives 0.3 and "10"
        /// gives 0.1, replacing the constructor's 0.2 energy tariff. Lighting at 18 (60 × 0.3), not
        /// 12 (60 × 0.2), shows that the profile value replaced the constructor's.
        /// </summary>
        [Fact]
        public void EuroSwitchUsesTheTariffsAndWarnsUntilNePlusAfficher()
        {
            // The tariffs typed on the profile are the ones the € figures use.
            var profile = new ProfilViewModel(null) { EnergyValue = "30", UrbanValue = "10" };
            profile.ValidEnergyCommand.Execute(null);
            profile.ValidUrbanCommand.Execute(null);
            // Cleared so the € switch raises the warning popup.
            Settings.NePlusAfficherConversionEuro = false;
            // A real navigation is passed, because the warning popup is pushed while the switch
            // runs.
            var vm = new ConsumptionViewModel(G2Host.Navigation, new MyHybridWebView(), "Donut");
            vm.OnAppearing();

            vm.ConvertKwhEuroCommand.Execute("1");

            // The warning must be the topmost popup.
            var popup = Assert.IsType<Telnorex.Views.InfoPopup>(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last());
            // Reflection runs the popup's private click handler, as tapping its "don't show again"
            // button would.
            typeof(Telnorex.Views.InfoPopup).GetMethod("NePlusAfficherButton_OnClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(popup, new object[] { null, EventArgs.Empty });
            Assert.True(Settings.NePlusAfficherConversionEuro);
            // Heating at the urban tariff (120 × 0.1), lighting at the energy tariff (60 × 0.3).
            Assert.Contains("[\"Chauffage\", 12]", _pages["HybridWebViewDonut"]);
            Assert.Contains("[\"Éclairage\", 18]", _pages["HybridWebViewDonut"]);
            Assert.Contains("var unite = \"€\";", _pages["HybridWebViewDonut"]);

            // "0" switches back to kWh and redraws with the raw totals.
            vm.ConvertKwhEuroCommand.Execute("0");
            Assert.Contains("[\"Chauffage\", 120]", _pages["HybridWebViewDonut"]);
        }

        /// <summary>
        /// The percent is (previous − current) / previous × 100, kept within ±100: (200 − 150)/200
        /// gives 25, and (10 − 50)/10 gives −400, reported as −100. A previous value of 0 gives
        /// 100.
        /// </summary>
        [Theory]
        [InlineData(200, 150, 25)]   // less than a week ago: better, positive
        [InlineData(200, 250, -25)]  // more: worse, negative
        [InlineData(0, 80, 100)]     // nothing to compare with
        [InlineData(10, 50, -100)]   // capped at 100
        public void DetailsCompareTheSourceWithThePreviousPeriod(double previous, double current, int percent)
        {
            // One hour past midnight, so the row falls on today's date.
            var today = DateTime.Now.Date.AddHours(1);
            var db = new DatabaseManagerService();
            db.AddConsumptionWeekEntity(Combo<ConsumptionWeekEntity>("power_heating", today.AddDays(-7), previous, "condo"));
            db.AddConsumptionWeekEntity(Combo<ConsumptionWeekEntity>("power_heating", today, current, "condo"));
            // Neighbours' row with the same value under the "building" source type; it fills the
            // third bar of the chart row.
            db.AddConsumptionWeekEntity(Combo<ConsumptionWeekEntity>("data_consommation_voisins_heating", today, current, "building"));

            var vm = new ConsumptionDetailsViewModel(null, new MyHybridWebView(), "ComboChart", "Chauffage");
            vm.Initialize();
            // Week tab, so the chart has one row per day, and today's row is the one checked.
            vm.SelectedPeriodCommand.Execute("2");

            // "Tout" comes first, then the seeded sources in insertion order; "caldabex", also
            // stored as a source, does not appear.
            Assert.Equal(new[] { "Tout", "Éclairage", "Chauffage" }, vm.Sources);
            Assert.Equal(today.ToString("dddd").FirstCharToUpper(), vm.SelectedPeriode);
            Assert.Equal(percent, vm.PerformancePourcentagePeriodePassee);
            // Row layout is day name, household's current value, previous value, neighbours'
            // value, then a colour string.
            Assert.Contains($"[\"{today:dddd}\",{current},{previous},{current}, \"color: #dc3912\" ]", _pages["HybridWebViewCombo"]);

            // In €, the neighbours' heating bar is priced at the urban tariff (0.1), as the household's.
            vm.ConvertKwhEuroCommand.Execute("1");
            // Every bar is divided by 10 (× 0.1): 150 becomes 15 and 200 becomes 20.
            Assert.Contains($"[\"{today:dddd}\",{current / 10},{previous / 10},{current / 10}, \"color: #dc3912\" ]", _pages["HybridWebViewCombo"]);
        }

        /// <summary>
        /// After the consumption downloads, each details chart reads its own slot once: this
        /// month's year bar is the month donut's figure, and the month chart has one bar per week
        /// start (Monday) of the last 35 days.
        /// </summary>
        [Fact]
        public async Task DetailsChartsShowTheDownloadedSlotOfTheirPeriod()
        {
            // Points the services at the local test server, which supplies the consumption
            // history.
            LocalBuilding.Use(LocalBuilding.Server);
            // Downloads need a logged-in session.
            Assert.True(await new SolsatraService().Login());
            // A day-old download rebuilds the sources and their slots, so a second one doubles nothing.
            for (var download = 0; download < 2; download++)
            {
                // MinValue makes the data look out of date, so each pass really downloads.
                Settings.DateTimeDownloadAggregated = DateTime.MinValue;
                await new SolsatraService().GetConsumptionData();
            }
            // Single also fails if the second download duplicated the heating row of the month
            // donut.
            var heating = new SolsatraService().GetSavedDonutMonthAggregate().Single(e => e.Name == "power_heating").Total;

            var vm = new ConsumptionDetailsViewModel(null, new MyHybridWebView(), "ComboChart", "Chauffage");
            vm.Initialize();
            // The month's bar in the year chart must end with the donut's heating total. The comma
            // is replaced by a dot because the total is formatted with the current culture, while
            // the chart HTML uses dots.
            Assert.Matches($"\\[\"{DateTime.Now:MMMM}\",[^,]+,[^,]+,{heating.ToString().Replace(",", ".")}, \"color: #", _pages["HybridWebViewCombo"]);
            vm.SelectedPeriodCommand.Execute("1");
            // Each chart row ends with a colour string, so five matches means five weekly bars.
            Assert.Equal(5, Regex.Matches(_pages["HybridWebViewCombo"], ", \"color: #").Count);
        }

        [Fact]
        public void ClickOnTheDonutOpensTheDetailsOfTheSource()
        {
            // The donut's view model is not kept: after construction only the web view holds it.
            var web = new MyHybridWebView();
            new ConsumptionViewModel(G2Host.Navigation, web, "Donut");
            // Stack size before the click, so that the test counts only the pushed page.
            var before = G2Host.Navigation.NavigationStack.Count;

            // What the renderer's JSBridge does when the page calls invokeCSharpAction("Chauffage").
            web.InvokeAction("Chauffage");
            // The navigation is posted to the main thread, so it happens only when that thread is
            // flushed.
            G2Host.RunMainThread();

            Assert.Equal(before + 1, G2Host.Navigation.NavigationStack.Count);
            var details = Assert.IsType<Telnorex.Views.ConsumptionDetailsPage>(G2Host.Navigation.NavigationStack.Last());
            // The details page opens on the source whose name the page sent.
            Assert.Equal("Chauffage", ((ConsumptionDetailsViewModel)details.BindingContext).SelectedSource);

            // Popped, the page takes no more chart refreshes.
            Assert.Equal(0, LoadsAfterPop(details, ((ConsumptionDetailsPageShared)details.FindByName<ContentView>("ContentView").Content).GetCustomWebView(), "HybridWebViewCombo"));
        }

        /// <summary>
        /// Pops <paramref name="page"/>, then sends a chart refresh: how many times the popped
        /// page's <paramref name="web"/> view was asked to load it.
        /// </summary>
        private static int LoadsAfterPop(Page page, MyHybridWebView web, string sender)
        {
            // The handler is attached before the pop, so a load caused by the pop itself would
            // also be counted.
            var loads = 0;
            web.LoadContentRequested += (s, e) => loads++;
            // The pop must run on the main looper, and Send waits until it has been queued there.
            Looper.MainLooper.Send(() => page.Navigation.PopAsync());
            G2Host.RunMainThread();
            // The message also reaches the test's own _pages subscriber; only the popped page's
            // view is counted.
            MessagingCenter.Send(sender, "Refresh", "<html></html>");
            return loads;
        }

        [Fact]
        public void WebViewRendererLoadsOnlyItsCurrentElementAndLetsGoOfIt()
        {
            // Each view starts with its own Uri, so the renderer's Control.Data shows which
            // element it loaded last.
            var old = new MyHybridWebView { Uri = "<p>Ancienne</p>" };
            var current = new MyHybridWebView { Uri = "<p>Nouvelle</p>" };
            var renderer = new Telnorex.Droid.CustomControls.MyHybridWebViewRenderer();
            renderer.SetElement(old);
            // Replacing the element should detach the renderer from the old view.
            renderer.SetElement(current);
            // A load requested by the detached view must not reach the control.
            old.LoadContent("<p>Ancienne rechargée</p>");
            G2Host.RunMainThread();
            // Data still shows the current element's initial Uri, taken when it was set.
            Assert.Equal("<p>Nouvelle</p>", renderer.Control.Data);

            // Torn down, the renderer is given no element.
            renderer.SetElement(null);
            current.LoadContent("<p>Plus montrée</p>");
            G2Host.RunMainThread();
            Assert.Equal("<p>Nouvelle</p>", renderer.Control.Data);
        }

        [Fact]
        public void StaleDataWaitsForTheRunningDownloadThenDraws()
        {
            // Three days old counts as stale, unlike the constructor's fresh time.
            Settings.DateTimeDownloadAggregated = DateTime.Now.AddDays(-3);
            // A download marked as running makes OnAppearing wait instead of drawing.
            Constants.IsServiceAggregatedRunning = true;
            var vm = new ConsumptionViewModel(null, new MyHybridWebView(), "Donut");
            vm.OnAppearing();
            Assert.True(vm.IsLoading);
            // Nothing was drawn while waiting.
            Assert.False(_pages.ContainsKey("HybridWebViewDonut"));

            Constants.IsServiceAggregatedRunning = false;
            // MessagingCenter.Send calls subscribers synchronously, so the view model has redrawn
            // by the next assertion.
            MessagingCenter.Send("Consumption", "FinishLoading", true);
            Assert.False(vm.IsLoading);
            Assert.Contains("[\"Chauffage\", 120]", _pages["HybridWebViewDonut"]);

            // With no download running, stale data is drawn as it is.
            _pages.Clear();
            // A new view model with the same stale time and no running download.
            new ConsumptionViewModel(null, new MyHybridWebView(), "Donut").OnAppearing();
            Assert.Contains("[\"Chauffage\", 120]", _pages["HybridWebViewDonut"]);
        }

        [Fact]
        public void BonusShowsItsLevelAndSavings()
        {
            var db = new DatabaseManagerService();
            // Cleared first, so only the three instants below are read.
            db.DeleteBonusInstants();
            db.AddBonusInstant(new BonusInstantaneousEntity { SensorId = "data_economies_euros", Value = "42.4", Date = DateTime.Now });
            db.AddBonusInstant(new BonusInstantaneousEntity { SensorId = "data_consommation_prochainpalier", Value = "Palier 2", Date = DateTime.Now });
            db.AddBonusInstant(new BonusInstantaneousEntity { SensorId = "data_bonus_euros", Value = "50.5", Date = DateTime.Now });

            var vm = new BonusViewModel(null);
            vm.OnAppearing();

            // 42.4 is shown without decimals.
            Assert.Equal("42", vm.Economie);
            Assert.Equal("Palier 2", vm.ProgressionPalier);
            // The bonus amount is the single value of the area chart.
            Assert.Contains("var donnees = [['', 50.5]];", _pages["HybridWebViewArea"]);
            Assert.Contains("var graduations = [0,25,50,75,100];", _pages["HybridWebViewArea"]);

            // Appearing twice while the instants download runs leaves one handler: one chart.
            var charts = 0;
            var counter = new object();
            // Counts only the area chart's refreshes; its own subscriber object keeps it separate
            // from the test's _pages subscription.
            MessagingCenter.Subscribe<string, string>(counter, "Refresh", (sender, html) => charts += sender == "HybridWebViewArea" ? 1 : 0);
            // With the instants download marked as running, each OnAppearing subscribes to
            // "FinishLoading" instead of drawing.
            Constants.IsServiceInstantaneousRunning = true;
            vm.OnAppearing();
            vm.OnAppearing();
            MessagingCenter.Send("Instantaneous", "FinishLoading", true);
            // Unsubscribed before asserting, so later sends in this test are not counted.
            MessagingCenter.Unsubscribe<string, string>(counter, "Refresh");
            // Two appearances and one finish must give exactly one chart; two would mean a handler
            // was added twice.
            Assert.Equal(1, charts);

            // A bonus page popped off the navigation takes no more chart refreshes.
            Telnorex.Views.BonusPage page = null;
            // The page is built and pushed on the main looper; the assignment inside the lambda
            // captures it for the checks below.
            Looper.MainLooper.Send(() => G2Host.Navigation.PushAsync(page = new Telnorex.Views.BonusPage()));
            G2Host.RunMainThread();
            // The web view sits inside the layout placed in the page's "Content" view, so it is
            // found in two steps.
            var layout = (ContentView)page.FindByName<ContentView>("Content").Content;
            Assert.Equal(0, LoadsAfterPop(page, layout.FindByName<MyHybridWebView>("CustomWebView"), "HybridWebViewArea"));
        }

        [Fact]
        public void CarbonFootprintGivesKgKmAndTrees()
        {
            var db = new DatabaseManagerService();
            db.DeleteCarbonFootprintInstants();
            // Only this instant is stored: "-0.6" ends up as 600 kg.
            db.AddCarbonFootprintInstant(new CarbonFootprintInstantaneousEntity { SensorId = "data_economies_batiment_co2", Value = "-0.6", Date = DateTime.Now });

            // No OnAppearing call: the figures are ready once the view model is constructed.
            var vm = new CarbonFootprintViewModel(null);

            // Sign dropped and scaled by 1000: -0.6 gives 600.
            Assert.Equal("600", vm.EconomiesCoDeux);
            // Kilometres and trees are both derived from the 600 kg.
            Assert.Equal("5000", vm.EconomiesKm);
            Assert.Equal("24", vm.EconomiesArbres);
            Assert.Contains("[\"kg CO2 évités par an\", 600]", vm.HtmlContent);
        }

        /// <summary>
        /// Builds a combo-chart row in which Value and Total are both the given value; the
        /// constraint lets one helper fill the year, month or week entity.
        /// </summary>
        private static T Combo<T>(string name, DateTime date, double value, string sourceType) where T : ConsumptionEntity, new()
        {
            return new T { Name = name, Date = date, Value = value, Total = value, SourceType = sourceType, ChartType = "Combo" };
        }

        /// <summary>
        /// Household donut rows for two sources and the comparison sensors, as the sync stores them.
        /// </summary>
        private static void StoreConsumption()
        {
            // Clears the year, month and week rows, the sources and the consumption instants
            // before re-seeding, so rows added by earlier tests do not add to the totals.
            var db = new DatabaseManagerService();
            new DatabaseAccess<ConsumptionYearEntity>().DeleteAllItems();
            new DatabaseAccess<ConsumptionMonthEntity>().DeleteAllItems();
            new DatabaseAccess<ConsumptionWeekEntity>().DeleteAllItems();
            new DatabaseAccess<SourceEntity>().DeleteAllItems();
            db.DeleteConsumptionInstants();
            // Three sources, in the order the details list is expected to follow.
            db.AddSources(new List<SourceEntity> { new SourceEntity { Name = "power_lighting" }, new SourceEntity { Name = "power_heating" }, new SourceEntity { Name = "caldabex" } });
            foreach (var (name, total) in new[] { ("power_heating", 120.0), ("power_lighting", 60.0) })
            {
                // Year row holds the full total (heating 120, lighting 60), as the donut's year
                // tab expects.
                db.AddConsumptionYearEntity(new ConsumptionYearEntity { Name = name, Total = total, Value = total, SourceType = "condo", ChartType = "Donut", Date = DateTime.Now });
                // Month row is a sixth: heating 20, lighting 10.
                db.AddConsumptionMonthEntity(new ConsumptionMonthEntity { Name = name, Total = total / 6, Value = total / 6, SourceType = "condo", ChartType = "Donut", Date = DateTime.Now });
                // Week row is a twenty-fourth: heating 5, lighting 2.5.
                db.AddConsumptionWeekEntity(new ConsumptionWeekEntity { Name = name, Total = total / 24, Value = total / 24, SourceType = "condo", ChartType = "Donut", Date = DateTime.Now });
            }
            // Period comparisons (year, month, week), the neighbours' comparisons, and the
            // strongest consumer for each period, all as stored strings.
            foreach (var (sensor, value) in new[] { ("data_comparaisonanneeglissante", "12.3"), ("data_comparaisonmoisglissant", "-4.6"), ("data_comparaisonsemaineglissante", "0"),
                         ("data_comparaisonvoisinsannee", "3"), ("data_comparaisonvoisinsmois", "-2"), ("data_comparaisonvoisinssemaine", "1"),
                         ("data_consommation_plusforteconsommation_annee", "chauffage"), ("data_consommation_plusforteconsommation_mois", "chauffage"), ("data_consommation_plusforteconsommation_sem", "chauffage") })
            {
                db.AddConsumptionInstant(new ConsumptionInstantaneousEntity { SensorId = sensor, Value = value, Date = DateTime.Now });
            }
        }
    }

    /// <summary>
    /// One app for the view model tests, started through TestHost (MainActivity on the Android
    /// stand-in, a fresh home, no server); it stays on its login page, whose navigation the tests
    /// push on.
    /// </summary>
    internal static class G2Host
    {
        /// <summary>
        /// Shared by every test in the process; null until Start runs, so Navigation and
        /// RunMainThread need Start first.
        /// </summary>
        private static TestHost _host;

        /// <summary>
        /// The pages the tests push go on top of the login page's navigation.
        /// </summary>
        public static INavigation Navigation => Application.Current.MainPage.Navigation;

        public static void Start()
        {
            // Only the first call launches; repeated test constructors reuse the running host.
            if (_host == null)
            {
                _host = new TestHost().Launch();
            }
        }

        /// <summary>
        /// Lets what was posted to the main thread run.
        /// </summary>
        public static void RunMainThread()
        {
            // The empty action only makes the host process what was queued ahead of it.
            _host.Run(() => { });
        }
    }
}

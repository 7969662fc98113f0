/*
 * Tests the home dashboard texts that HomeDataService builds from the local test server, the
 * stored home row and the carbon instant. The constructor re-seeds the carbon instant and empties
 * the weather settings, so each test fetches the weather first. The tests cover the values a fetch
 * yields, then those stored after the server becomes unreachable, then the placeholders once the
 * stored rows are gone, and finally the one-hour limit on weather requests.
 */
using System;
using System.Threading.Tasks;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Services;
using Xunit;

namespace Telnorex.Tests
{
    /// <summary>
    /// The home dashboard values of HomeDataService and its weather service, against stubs/Server.
    /// </summary>
    public class HomeDataTests
    {
        /// <summary>
        /// Used to seed and read the rows the service falls back on.
        /// </summary>
        private readonly DatabaseManagerService _db = new DatabaseManagerService();

        public HomeDataTests()
        {
            LocalBuilding.Use(LocalBuilding.Server);
            _db.DeleteCarbonFootprintInstants();
            // -0.0042 is shown as "4": sign dropped, scaled by 1000 and rounded.
            _db.AddCarbonFootprintInstant(new CarbonFootprintInstantaneousEntity { SensorId = "data_economies_batiment_co2", Value = "-0.0042", Date = DateTime.Now });
            // An empty location makes the service fall back to Constants.DefaultCity.
            Settings.WeatherLocation = string.Empty;
            // MinValue makes the weather look out of date, so the first call fetches it.
            Settings.DateTimeDownloadWeather = DateTime.MinValue;
        }

        [Fact]
        public async Task HomeTextsComeFromTheServer()
        {
            Assert.True(await new SolsatraService().Login());

            var home = await new HomeDataService().GetHomeDataAsync();

            Assert.Equal("3/5", home.LightText);
            Assert.Equal("2/4", home.StoreText);
            Assert.Equal("Pièce à vivre", home.HomePlaceText);
            // Rounded to one decimal with the current culture's separator, as the service formats
            // it.
            Assert.Equal(Math.Round(21.46m, 1).ToString(), home.HomeTempText);
            Assert.Equal("8", home.BonusText);
            Assert.Equal("4", home.EconomyEuroText);
            Assert.Equal("13", home.EconomyWattText);
            Assert.Equal("4", home.Co2Text);
            Assert.Equal("17", home.ActualTempText);
            Assert.Equal("01d", home.ActualTempImage);
            Assert.Equal("16", home.TomorrowMorningTempText);
            Assert.Equal("20", home.TomorrowNoonTempText);
            Assert.Equal($"{DateTime.Today.AddDays(1):ddd} matin", home.TomorrowMorningTitleText);
            // Tomorrow's icons are those of 08:00 and 17:00, as the temperatures.
            Assert.Equal(("02d", "03d"), (home.TomorrowMorningTempImage, home.TomorrowNoonTempImage));
            Assert.StartsWith("Dernière mise à jour ", home.RefreshDateTime);
            Assert.Equal(Constants.DefaultCity, Settings.WeatherLocation);
            // A fetch also stores the home row that the offline path reads.
            Assert.Equal("3/5", _db.GetHomeEntity().LightText);
        }

        [Fact]
        public async Task ServerDownGivesStoredValuesThenPlaceholders()
        {
            Assert.True(await new SolsatraService().Login());
            var stored = await new HomeDataService().GetHomeDataAsync();
            // A free port with nothing listening makes every request fail.
            Environment.SetEnvironmentVariable("TELNOREX_SERVER", $"http://127.0.0.1:{TestHost.FreePort()}/");
            // Forces a weather attempt, which fails on the unreachable server.
            Settings.DateTimeDownloadWeather = DateTime.MinValue;

            var fromStored = await new HomeDataService().GetHomeDataAsync();

            Assert.Equal(new[] { "3/5", "2/4", "Pièce à vivre", "8", "17" },
                new[] { fromStored.LightText, fromStored.StoreText, fromStored.HomePlaceText, fromStored.BonusText, fromStored.ActualTempText });
            // The same refresh time shows the values are the stored ones, not newly fetched.
            Assert.Equal(stored.RefreshDateTime, fromStored.RefreshDateTime);

            // With no stored home row and no carbon instant, only placeholders remain.
            new DatabaseAccess<HomeEntity>().DeleteAllItems();
            _db.DeleteCarbonFootprintInstants();
            Settings.DateTimeDownloadWeather = DateTime.MinValue;

            var placeholders = await new HomeDataService().GetHomeDataAsync();

            Assert.Equal(new[] { "0/0", "0/0", "Inconnu", "?", "?", "?", "?", "?", "?" },
                new[] { placeholders.LightText, placeholders.StoreText, placeholders.HomePlaceText, placeholders.HomeTempText, placeholders.BonusText, placeholders.Co2Text, placeholders.EconomyEuroText, placeholders.ActualTempText, placeholders.TomorrowMorningTempText });
        }

        [Fact]
        public async Task WeatherIsFetchedAtMostOnceAnHour()
        {
            Assert.True(await new SolsatraService().Login());
            var homeDataService = new HomeDataService();
            Assert.Equal("17", (await homeDataService.GetHomeDataAsync()).ActualTempText);

            // The edited server reports 280.15 K, that is 7 °C, and is disposed when the block
            // ends.
            using (var colder = LocalBuilding.StartEdited(d => d["weather"][0]["currentK"] = 280.15))
            {
                LocalBuilding.Use(colder);
                // Logs in again against the edited server.
                Assert.True(await new SolsatraService().Login());

                // Still 17: the previous weather fetch is less than an hour old.
                Assert.Equal("17", (await homeDataService.GetHomeDataAsync()).ActualTempText);

                // Set in UTC, two hours back, so the next call counts as due and fetches the
                // colder weather.
                Settings.DateTimeDownloadWeather = DateTime.UtcNow.AddHours(-2);
                Assert.Equal("7", (await homeDataService.GetHomeDataAsync()).ActualTempText);
            }
        }
    }
}

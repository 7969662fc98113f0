/*
 * Builds the home dashboard snapshot, a HomeEntity, from Solsatra sensor readings, the weather
 * service and the last stored snapshot. GetHomeDataAsync calls one getter per value in turn, and
 * each getter catches its own errors and falls back to the previous snapshot's value or a
 * placeholder. Two fields carry state across these calls: _previousHomeData is the fallback
 * source, and _isAllDataRefreshed is a flag that some getters clear and that decides the refresh
 * text. Weather is fetched again only when the download time kept in Settings is an hour or more
 * old; otherwise it is copied from the previous snapshot. The finished snapshot is saved to the
 * database and becomes the new previous snapshot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models;
using Xamarin.Forms;

namespace Telnorex.Services
{
    public class HomeDataService
    {
        readonly SolsatraService _solsatraService;
        readonly WeatherService _weatherService;
        readonly DatabaseManagerService _databaseManagerService;
        /// <summary>
        /// Placeholder in the "on/total" or "closed/total" form of the lights and shutters texts,
        /// used when no count and no earlier value exist.
        /// </summary>
        private const string DefaultValueLightsAndShutters = "0/0";
        private const string DefaultRoomName = "Inconnu";
        private const string DefaultRoomTemperature = "?";

        /// <summary>
        /// Placeholder for every numeric text: weather temperatures and the bonus, CO2 and economy
        /// values.
        /// </summary>
        private const string DefaultValue = "?";
        /// <summary>
        /// Last snapshot, loaded from the database at construction and replaced after each
        /// successful refresh; null when nothing was stored yet, in which case the getters use
        /// placeholders.
        /// </summary>
        HomeEntity _previousHomeData;

        /// <summary>
        /// Set to true at the start of each refresh and cleared by the lights, shutters and
        /// room-temperature getters when they fall back; GetRefreshedDateTime reads it last to
        /// choose between a new and the old refresh text.
        /// </summary>
        bool _isAllDataRefreshed;

        /// <summary>
        /// Errors here are only logged, so a failure leaves the services assigned after the failing
        /// step, and _previousHomeData, unassigned; later refreshes then fail inside the getters'
        /// own catch blocks.
        /// </summary>
        public HomeDataService()
        {
            try
            {
                _solsatraService = new SolsatraService();
                _weatherService = new WeatherService();
                _databaseManagerService = new DatabaseManagerService();
                _previousHomeData = _databaseManagerService.GetHomeEntity();
            }
            catch (Exception e)
            {
                var logService = DependencyService.Get<ILogService>();
                logService.WriteLog(e.ToString());
            }
        }

        #region Home data retrieving

        /// <summary>
        /// Returns null instead of throwing when an unexpected error escapes the getters, so
        /// callers must handle a null snapshot.
        /// </summary>
        public async Task<HomeEntity> GetHomeDataAsync()
        {
            try
            {
                _isAllDataRefreshed = true;
                // One row, always under the same id, so it replaces the stored one and reads
                // back as saved (GetSavedHomeData treats id 0 as no row).
                var homeData = new HomeEntity { Id = 1 };

                // The getters are awaited one after another, and several of them read
                // _previousHomeData and write _isAllDataRefreshed, so they are not run in
                // parallel.
                homeData.LightText = await GetLightsAsync();
                homeData.StoreText = await GetShuttersAsync();

                var roomTemperature = await GetRoomTemperatureAsync();
                homeData.HomePlaceText = roomTemperature.Name;
                homeData.HomeTempText = roomTemperature.Temperature;

                homeData.BonusText = await GetInstantBonusAsync();
                homeData.Co2Text = await GetInstantImpactCo2();
                homeData.EconomyEuroText = await GetInstantEconomyEuro();
                homeData.EconomyWattText = await GetInstantEconomyWatt();

                // Refresh window check: with a last download at 10:20 UTC, a call at 11:00 copies
                // the old weather and a call at 11:20 fetches again.
                if (Settings.DateTimeDownloadWeather <= DateTime.UtcNow.AddHours(-1))
                {
                    // Ensures Settings.WeatherLocation is not empty before the city-based weather
                    // calls read it.
                    GetWeatherLocation();
                    var actualWeather = await GetActualWeatherAsync();
                    homeData.ActualTempText = actualWeather.Temperature;
                    homeData.ActualTempImage = actualWeather.Image;

                    var foreCastWeather = await GetForeCaseWeatherAsync();
                    homeData.TomorrowMorningTempImage = foreCastWeather.MorningWeather.Image;
                    homeData.TomorrowMorningTempText = foreCastWeather.MorningWeather.Temperature;
                    homeData.TomorrowMorningTitleText = foreCastWeather.MorningWeather.Title;
                    homeData.TomorrowNoonTempImage = foreCastWeather.AfternoonWeather.Image;
                    homeData.TomorrowNoonTempText = foreCastWeather.AfternoonWeather.Temperature;
                    homeData.TomorrowNoonTitleText = foreCastWeather.AfternoonWeather.Title;
                    // Stamped even when the fetches above fell back to previous or default values,
                    // so a failed fetch is not retried for another hour.
                    Settings.DateTimeDownloadWeather = DateTime.UtcNow;
                }
                else
                {
                    // With no previous snapshot these fields stay null rather than taking
                    // DefaultValue.
                    homeData.ActualTempText = _previousHomeData?.ActualTempText;
                    homeData.ActualTempImage = _previousHomeData?.ActualTempImage;
                    homeData.TomorrowMorningTempImage = _previousHomeData?.TomorrowMorningTempImage;
                    homeData.TomorrowMorningTempText = _previousHomeData?.TomorrowMorningTempText;
                    homeData.TomorrowMorningTitleText = _previousHomeData?.TomorrowMorningTitleText;
                    homeData.TomorrowNoonTempImage = _previousHomeData?.TomorrowNoonTempImage;
                    homeData.TomorrowNoonTempText = _previousHomeData?.TomorrowNoonTempText;
                    homeData.TomorrowNoonTitleText = _previousHomeData?.TomorrowNoonTitleText;
                }

                // Must come after every getter, because any of the lights, shutters or
                // room-temperature getters may have cleared _isAllDataRefreshed.
                homeData.RefreshDateTime = GetRefreshedDateTime();

                // Saved before _previousHomeData is replaced, so the stored row and the in-memory
                // fallback match.
                _databaseManagerService.AddOrUpdateHomeEntity(homeData);
                _previousHomeData = homeData;
                return homeData;
            }
            catch (Exception e)
            {
                var logService = DependencyService.Get<ILogService>();
                logService.WriteLog(e.ToString());
                return null;
            }
        }

        #endregion

        #region Weather

        /// <summary>
        /// Fills an empty Settings.WeatherLocation with Constants.DefaultCity and leaves any other
        /// value unchanged.
        /// </summary>
        private void GetWeatherLocation()
        {
            if (Settings.WeatherLocation == string.Empty)
            {
                var ip = string.Empty;

                Settings.WeatherLocation = ip == string.Empty ? Constants.DefaultCity : ip;
            }
        }

        /// <summary>
        /// Rounds the first reading to a whole number: "12.6" parses with the invariant culture as
        /// 12.6 and becomes "13". An empty or missing result keeps the previous text, while a parse
        /// or service error gives DefaultValue.
        /// </summary>
        private async Task<string> GetInstantEconomyWatt()
        {
            try
            {
                // Double.Parse with the invariant culture expects a dot as the decimal separator;
                // ToString afterwards uses the current culture.
                var hestiaInstantImpactWatt = await _solsatraService.GetInstantByType("data_economies_kwh");

                string instantImpactWatt;
                if (hestiaInstantImpactWatt?.Instantaneous?.Results?.Count > 0)
                {
                    instantImpactWatt = Math.Round(double.Parse(hestiaInstantImpactWatt.Instantaneous.Results[0].Value, CultureInfo.InvariantCulture), 0).ToString();
                }
                else
                {
                    instantImpactWatt = _previousHomeData != null ? _previousHomeData.EconomyWattText : DefaultValue;
                }
                return instantImpactWatt;
            }
            catch (Exception e)
            {
                var logService = DependencyService.Get<ILogService>();
                logService.WriteLog(e.ToString());
                return DefaultValue;
            }
        }

        /// <summary>
        /// Same pattern as GetInstantEconomyWatt for the euro savings reading: the first result is
        /// rounded to a whole number, with the previous text as fallback for an empty result and
        /// DefaultValue on error.
        /// </summary>
        private async Task<string> GetInstantEconomyEuro()
        {
            try
            {
                var hestiaInstantImpactEuro = await _solsatraService.GetInstantByType("data_economies_euros");

                string instantImpactEuro;
                if (hestiaInstantImpactEuro?.Instantaneous?.Results?.Count > 0)
                {
                    instantImpactEuro = Math.Round(double.Parse(hestiaInstantImpactEuro.Instantaneous.Results[0].Value, CultureInfo.InvariantCulture), 0).ToString();
                }
                else
                {
                    instantImpactEuro = _previousHomeData != null ? _previousHomeData.EconomyEuroText : DefaultValue;
                }
                return instantImpactEuro;
            }
            catch (Exception e)
            {
                var logService = DependencyService.Get<ILogService>();
                logService.WriteLog(e.ToString());
                return DefaultValue;
            }
        }

        /// <summary>
        /// Reads the carbon-footprint readings kept by SolsatraService rather than requesting a new
        /// one, so no await happens here.
        /// </summary>
        private async Task<string> GetInstantImpactCo2()
        {
            try
            {
                var instantImpactCo2Entities = _solsatraService.GetSavedCarbonFootprintInstantaneous();

                string hestiaInstantImpactCo2;
                if (instantImpactCo2Entities?.Count > 0)
                {
                    // The matched value is multiplied by 1000, rounded and made positive:
                    // "-0.0237" gives -23.7, which rounds to -24 and is shown as "24". When no
                    // entry contains the sensor id, Parse receives null and throws, and the catch
                    // returns DefaultValue.
                    hestiaInstantImpactCo2 = Math.Abs(Math.Round(double.Parse(
                        instantImpactCo2Entities
                            .FirstOrDefault(i => i.SensorId.Contains("data_economies_batiment_co2"))?.Value, CultureInfo.InvariantCulture) * 1000, 0)).ToString();
                }
                else
                {
                    hestiaInstantImpactCo2 = _previousHomeData != null ? _previousHomeData.Co2Text : DefaultValue;
                }

                return hestiaInstantImpactCo2;
            }
            catch (Exception e)
            {
                var logService = DependencyService.Get<ILogService>();
                logService.WriteLog(e.ToString());
                return DefaultValue;
            }
        }

        /// <summary>
        /// Rounds the bonus reading to a whole number, as the economy getters do; none of these
        /// three value getters clears _isAllDataRefreshed.
        /// </summary>
        private async Task<string> GetInstantBonusAsync()
        {
            try
            {
                var hestiaInstantBonus = await _solsatraService.GetInstantByType("data_bonus_euros");

                string instantBonus;

                if (hestiaInstantBonus?.Instantaneous?.Results?.Count > 0)
                {
                    instantBonus = Math.Round(double.Parse(hestiaInstantBonus.Instantaneous.Results[0].Value, CultureInfo.InvariantCulture), 0).ToString();
                }
                else
                {
                    instantBonus = _previousHomeData != null ? _previousHomeData.BonusText : DefaultValue;
                }

                return instantBonus;
            }
            catch (Exception e)
            {
                var logService = DependencyService.Get<ILogService>();
                logService.WriteLog(e.ToString());
                return DefaultValue;
            }
        }

        /// <summary>
        /// With no full refresh and no previous snapshot, the result is an empty string.
        /// </summary>
        private string GetRefreshedDateTime()
        {
            var refreshDateTime = string.Empty;
            if (_isAllDataRefreshed)
                refreshDateTime = "Dernière mise à jour " + DateTime.Now.ToString("G");
            else if (_previousHomeData != null)
                refreshDateTime = _previousHomeData.RefreshDateTime;

            return refreshDateTime;
        }

        /// <summary>
        /// Takes temperatures from the coordinate-based forecast and icons from the city-based
        /// forecast, both for tomorrow at 08:00 and 17:00.
        /// </summary>
        private async Task<ForeCaseWeather> GetForeCaseWeatherAsync()
        {
            try
            {
                ForeCaseWeather foreCaseWeather = new ForeCaseWeather();

                var weather = await _weatherService.GetForecaseWeatherByCity(Settings.WeatherLocation);

                // Fetched and used before the null check on weather below, so a failure here ends
                // in the catch and gives default values, not previous ones.
                var previsions = await _weatherService.GetForecaseTemperatureByCoordinates(Settings.WeatherLocationLatitude, Settings.WeatherLocationLongitude);

                var tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
                // Matches the exact timestamp string, for example "2030-01-15 08:00:00 UTC" for
                // tomorrow's date, and converts Kelvin to Celsius: 288.4 − 273.15 = 15.25, which
                // rounds to 15. When no step matches, First throws and the catch returns defaults.
                var morningTemperature = Math.Round(previsions.Echeance.First(e => e.Timestamp == tomorrow + " 08:00:00 UTC").Temperature.Level.First().Text - 273.15,0);
                var afternoonTemperature = Math.Round(previsions.Echeance.First(e => e.Timestamp == tomorrow + " 17:00:00 UTC").Temperature.Level.First().Text - 273.15,0);

                // Reuses the variable for the short day name in the current culture, which labels
                // both periods.
                tomorrow = DateTime.Today.AddDays(1).ToString("ddd");

                foreCaseWeather.MorningWeather.Title = $"{tomorrow} matin";
                foreCaseWeather.AfternoonWeather.Title = $"{tomorrow} après-midi";

                if (weather != null)
                {
                    foreCaseWeather.MorningWeather.Temperature = morningTemperature.ToString();
                    // Each period takes the icon of the first forecast step from tomorrow's 08:00
                    // (morning) or 17:00 (afternoon) on, the hours of the temperatures above.
                    foreCaseWeather.MorningWeather.Image = weather.List.First(s => string.CompareOrdinal(s.Date, DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + " 08:00:00") >= 0).Weathers[0].IconName;
                    foreCaseWeather.AfternoonWeather.Temperature = afternoonTemperature.ToString();
                    foreCaseWeather.AfternoonWeather.Image = weather.List.First(s => string.CompareOrdinal(s.Date, DateTime.Today.AddDays(1).ToString("yyyy-MM-dd") + " 17:00:00") >= 0).Weathers[0].IconName;
                }
                else
                {
                    // Replaces the whole object, titles included, with the previous snapshot's
                    // forecast or the defaults.
                    foreCaseWeather = GetPreviousOrDefaultForeCaseWeather();
                }
                return foreCaseWeather;
            }
            catch (Exception e)
            {
                var logService = DependencyService.Get<ILogService>();
                logService.WriteLog(e.ToString());
                return GetDefaultForeCaseWeather();
            }
            
        }

        /// <summary>
        /// Copies all six stored forecast fields as they are; without a stored snapshot it returns
        /// placeholder temperatures for both periods.
        /// </summary>
        private ForeCaseWeather GetPreviousOrDefaultForeCaseWeather()
        {
            ForeCaseWeather foreCaseWeather = new ForeCaseWeather();
            if (_previousHomeData != null)
            {
                foreCaseWeather.MorningWeather.Image = _previousHomeData.TomorrowMorningTempImage;
                foreCaseWeather.MorningWeather.Temperature = _previousHomeData.TomorrowMorningTempText;
                foreCaseWeather.MorningWeather.Title = _previousHomeData.TomorrowMorningTitleText;
                foreCaseWeather.AfternoonWeather.Image = _previousHomeData.TomorrowNoonTempImage;
                foreCaseWeather.AfternoonWeather.Temperature = _previousHomeData.TomorrowNoonTempText;
                foreCaseWeather.AfternoonWeather.Title = _previousHomeData.TomorrowNoonTitleText;
            }
            else
            {
                foreCaseWeather = GetDefaultForeCaseWeather();
            }
            return foreCaseWeather;
        }

        /// <summary>
        /// Each period gets its own Weather instance with DefaultValue as the temperature and no
        /// image or title set.
        /// </summary>
        private ForeCaseWeather GetDefaultForeCaseWeather()
        {
            return new ForeCaseWeather()
            {
                MorningWeather = GetDefaultWeather(),
                AfternoonWeather = GetDefaultWeather()
            };
        }

        /// <summary>
        /// A null reply, or any weather entry without an icon name, yields the previous values. An
        /// empty Weathers list passes that check, so indexing it throws and the catch yields the
        /// default.
        /// </summary>
        private async Task<Weather> GetActualWeatherAsync()
        {
            try
            {
                Weather weather = new Weather();
                var actualWeather = await _weatherService.GetActualWeatherByCity(Settings.WeatherLocation);
                if (actualWeather != null)
                {
                    if (!actualWeather.Weathers.Any(w => string.IsNullOrEmpty(w.IconName)))
                    {
                        // Rounded to a whole number, for example 18.5 gives 18 because Math.Round
                        // on a double rounds midpoints to even.
                        weather.Temperature = Math.Round(actualWeather.Temperature.ActualTemperature, 0).ToString();
                        weather.Image = actualWeather.Weathers[0].IconName;
                    }
                    else
                    {
                        weather = GetPreviousOrDefaultActualWeather();
                    }
                }
                else
                {
                    weather = GetPreviousOrDefaultActualWeather();
                }

                return weather;
            }
            catch (Exception e)
            {
                var logService = DependencyService.Get<ILogService>();
                logService.WriteLog(e.ToString());
                return GetDefaultWeather();
            }
        }

        /// <summary>
        /// Falls back to the stored current-weather text and icon, or to a placeholder temperature
        /// when no snapshot exists.
        /// </summary>
        private Weather GetPreviousOrDefaultActualWeather()
        {
            Weather weather = new Weather();
            if (_previousHomeData != null)
            {
                weather.Temperature = _previousHomeData.ActualTempText;
                weather.Image = _previousHomeData.ActualTempImage;
            }
            else
            {
                weather = GetDefaultWeather();
            }
            return weather;
        }

        private Weather GetDefaultWeather()
        {
            return new Weather()
            {
                Temperature = DefaultValue
            };
        }

        #endregion

        #region Instants

        /// <summary>
        /// Builds "on/total" from the schedule results, for example 3 of 5 entries with Value "on"
        /// gives "3/5"; the comparison is exact and case-sensitive.
        /// </summary>
        private async Task<string> GetLightsAsync()
        {
            try
            {
                string lights = string.Empty;

                var lightsEntity = await _solsatraService.GetDeltaLightSchedules();

                // Only Results is null-checked after the first "?.", so a reply whose
                // Instantaneous is null throws here and the catch returns "0/0" instead of the
                // previous text.
                if (lightsEntity?.Instantaneous.Results != null)
                {
                    if (lightsEntity.Instantaneous.Results?.Count > 0)
                    {
                        var lightsCount = lightsEntity.Instantaneous.Results.Count;
                        lights = lightsEntity.Instantaneous.Results?.Where(l => l.Value == "on").ToList().Count + "/" + lightsCount;
                    }
                    else
                    {
                        // An empty or missing list counts as not refreshed, so the refresh text
                        // keeps its earlier value.
                        SetIsAllDataRefreshedToFalse();
                        lights = _previousHomeData != null ? _previousHomeData.LightText : DefaultValueLightsAndShutters;
                    }
                }
                else
                {
                    SetIsAllDataRefreshedToFalse();
                    lights = _previousHomeData != null ? _previousHomeData.LightText : DefaultValueLightsAndShutters;
                }

                return lights;
            }
            catch (Exception e)
            {
                var logService = DependencyService.Get<ILogService>();
                logService.WriteLog(e.ToString());
                SetIsAllDataRefreshedToFalse();
                return DefaultValueLightsAndShutters;
            }
        }

        /// <summary>
        /// Shared by the three instant getters so that any one fallback keeps the previous refresh
        /// text.
        /// </summary>
        private void SetIsAllDataRefreshedToFalse()
        {
            _isAllDataRefreshed = false;
        }

        /// <summary>
        /// Reports the room matching Constants.MainRoom, compared in lower case, with its
        /// temperature rounded to one decimal.
        /// </summary>
        private async Task<RoomTemperature> GetRoomTemperatureAsync()
        {
            try
            {
                RoomTemperature roomTemperature = new RoomTemperature();

                var temperatureEntity = await _solsatraService.GetInstantByType("temperature");

                if (temperatureEntity != null)
                {
                    // A null Results here throws and ends in the catch, which gives the default
                    // name and temperature.
                    var result = temperatureEntity.Instantaneous.Results.FirstOrDefault(r => r.Room.ToLower() == Constants.MainRoom.ToLower());
                    if (result != null)
                    {
                        // Replace is case-sensitive, so "livingroom" becomes "Pièce à vivre" while
                        // "LivingRoom" stays unchanged apart from capitalisation.
                        roomTemperature.Name = FirstCharToUpper(result.Room.Replace("livingroom", "Pièce à vivre"));
                        var temperature = decimal.Parse(result.Value, CultureInfo.InvariantCulture);
                        // Decimal rounding also goes to even at midpoints: 21.47 gives 21.5, and
                        // 21.45 gives 21.4; the current culture chooses the decimal separator.
                        roomTemperature.Temperature = Math.Round(temperature, 1).ToString();
                    }
                    else
                    {
                        // A missing main room falls back without clearing _isAllDataRefreshed,
                        // unlike a null reply.
                        roomTemperature = GetPreviousOrDefaultHomeTemperature();
                    }

                }
                else
                {
                    SetIsAllDataRefreshedToFalse();
                    roomTemperature = GetPreviousOrDefaultHomeTemperature();
                }

                return roomTemperature;
            }
            catch (Exception e)
            {
                var logService = DependencyService.Get<ILogService>();
                logService.WriteLog(e.ToString());
                SetIsAllDataRefreshedToFalse();
                return GetDefaultRoomTemperature();
            }
        }

        /// <summary>
        /// Copies the stored room name and temperature, or gives "Inconnu" and "?" when no snapshot
        /// exists.
        /// </summary>
        private RoomTemperature GetPreviousOrDefaultHomeTemperature()
        {
            RoomTemperature roomTemperature = new RoomTemperature();
            if (_previousHomeData != null)
            {
                roomTemperature.Name = _previousHomeData.HomePlaceText;
                roomTemperature.Temperature = _previousHomeData.HomeTempText;
            }
            else
            {
                roomTemperature = GetDefaultRoomTemperature();
            }

            return roomTemperature;
        }

        private RoomTemperature GetDefaultRoomTemperature()
        {
            return new RoomTemperature()
            {
                Name = DefaultRoomName,
                Temperature = DefaultRoomTemperature
            };
        }

        /// <summary>
        /// Uppercases only the first character using the current culture; null or empty input gives
        /// an empty string, and "kitchen" gives "Kitchen".
        /// </summary>
        private string FirstCharToUpper(string input)
        {
            if (String.IsNullOrEmpty(input))
                return String.Empty;
            return char.ToUpper(input[0]).ToString() + input.Substring(1);
        }

        /// <summary>
        /// Builds "closed/total" from the shutter schedules, trimming each value first, so "
        /// closed" counts; for example 2 of 4 closed gives "2/4".
        /// </summary>
        private async Task<string> GetShuttersAsync()
        {
            try
            {
                string shutters = string.Empty;

                var storesEntity = await _solsatraService.GetDeltaShutterSchedules();

                if (storesEntity != null)
                {
                    // The outer null check means a null reply reaches the fallback below; a null
                    // Instantaneous still throws here and ends in the catch.
                    if (storesEntity?.Instantaneous.Results != null)
                    {
                        if (storesEntity.Instantaneous.Results?.Count > 0)
                        {
                            var storesCount = storesEntity.Instantaneous.Results.Count;
                            // A null Value makes Trim throw, which ends in the catch and returns
                            // "0/0" rather than the previous text.
                            shutters = storesEntity.Instantaneous.Results?.Where(s => s.Value.Trim() == "closed").ToList().Count + "/" + storesCount;
                        }
                        else
                        {
                            SetIsAllDataRefreshedToFalse();
                            shutters = _previousHomeData != null ? _previousHomeData.StoreText : DefaultValueLightsAndShutters;
                        }
                    }
                    else
                    {
                        SetIsAllDataRefreshedToFalse();
                        shutters = _previousHomeData != null ? _previousHomeData.StoreText : DefaultValueLightsAndShutters;
                    }
                }
                else
                {
                    SetIsAllDataRefreshedToFalse();
                    shutters = _previousHomeData != null ? _previousHomeData.StoreText : DefaultValueLightsAndShutters;
                }

                return shutters;
            }
            catch (Exception e)
            {
                var logService = DependencyService.Get<ILogService>();
                logService.WriteLog(e.ToString());
                // Any exception counts as a failed refresh and returns the placeholder, not the
                // stored shutter text.
                SetIsAllDataRefreshedToFalse();
                return DefaultValueLightsAndShutters;
            }
        }

        #endregion
    }
}

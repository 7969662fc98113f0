/*
 * Fetches weather for the home screen from three endpoints under Enviroment.ServerUri: current
 * weather and forecast by city, read as JSON through GetJson, and a forecast by coordinates, read
 * as XML into Previsions. All calls share one static HttpClient. Errors thrown while fetching or
 * parsing are caught, written through the ILogService from DependencyService, and turned into a
 * null result, so every caller must check for null. The JSON classes at the end map the server's
 * lowercase keys onto readable property names with JsonProperty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Telnorex.Commons;
using Telnorex.DataAccess.Interfaces;
using Xamarin.Forms;
using Xml2CSharp;

namespace Telnorex.Services
{
    /// <summary>
    /// Current weather and forecasts for the home screen, from the weather service at
    /// Enviroment.ServerUri. Every failure is logged and gives null.
    /// </summary>
    public class WeatherService
    {
        /// <summary>
        /// Static, so every instance reuses one client and its connections instead of opening new
        /// ones on each call.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public async Task<CityWeather> GetActualWeatherByCity(string city)
        {
            // The city is escaped so that spaces and accents survive in the query: "Le Mans" is
            // sent as "Le%20Mans".
            return await GetJson<CityWeather>($"{Enviroment.ServerUri}weather/current?q={Uri.EscapeDataString(city)}");
        }

        public async Task<CityForecast> GetForecaseWeatherByCity(string city)
        {
            return await GetJson<CityForecast>($"{Enviroment.ServerUri}weather/forecast?q={Uri.EscapeDataString(city)}");
        }

        /// <summary>
        /// Forecast by three-hour steps, temperatures in Kelvin, read from the XML forecast.
        /// </summary>
        public async Task<Previsions> GetForecaseTemperatureByCoordinates(double lat, double lng)
        {
            try
            {
                // Invariant culture keeps '.' as the decimal point; on a French device 48.85 would
                // otherwise become "48,85" and blur the comma that separates latitude from
                // longitude.
                var url = $"{Enviroment.ServerUri}weather/gfs.xml?_ll={lat.ToString(CultureInfo.InvariantCulture)},{lng.ToString(CultureInfo.InvariantCulture)}";
                // GetStreamAsync throws on a non-success status, so that case is logged by the
                // catch below and gives null.
                using (var responseStream = await Client.GetStreamAsync(url))
                {
                    var serializer = new XmlSerializer(typeof(Previsions));
                    return (Previsions)serializer.Deserialize(responseStream);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return null;
            }
        }

        private static async Task<T> GetJson<T>(string url) where T : class
        {
            try
            {
                var response = await Client.GetAsync(url);
                // A non-success status returns null here without reaching the log.
                if (!response.IsSuccessStatusCode) return null;
                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    // Reading from the stream lets the serializer parse the body without first
                    // holding it as one string.
                    using (var reader = new JsonTextReader(new StreamReader(responseStream)))
                    {
                        return new JsonSerializer().Deserialize<T>(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return null;
            }
        }
    }

    /// <summary>
    /// Current weather of a city.
    /// </summary>
    public class CityWeather
    {
        [JsonProperty("weather")]
        public List<WeatherCondition> Weathers { get; set; }

        [JsonProperty("main")]
        public WeatherMeasure Temperature { get; set; }
    }

    /// <summary>
    /// Forecast of a city, by three-hour steps.
    /// </summary>
    public class CityForecast
    {
        [JsonProperty("list")]
        public List<CityForecastStep> List { get; set; }
    }

    public class CityForecastStep
    {
        /// <summary>
        /// The step's time in UTC, "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        [JsonProperty("dt_txt")]
        public string Date { get; set; }

        [JsonProperty("weather")]
        public List<WeatherCondition> Weathers { get; set; }
    }

    public class WeatherCondition
    {
        [JsonProperty("icon")]
        public string IconName { get; set; }
    }

    public class WeatherMeasure
    {
        /// <summary>
        /// In degrees Celsius.
        /// </summary>
        [JsonProperty("temp")]
        public double ActualTemperature { get; set; }
    }
}

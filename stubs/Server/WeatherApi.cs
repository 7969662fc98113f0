// Local stand-in for the remote building API (Solsatra), the weather service, the FCM backoffice and the media host, which can't be had here: the weather service (current weather and forecast by city as JSON, GFS forecast by coordinates as XML).
//
// Shapes served (server-api.md §4.3), temperatures in °C unless units=standard (Kelvin) or units=imperial (°F):
//   GET weather/current?q={city}  -> {"name":"Strasbourg","weather":[{"icon":"01d"}],"main":{"temp":17.4}}
//   GET weather/forecast?q={city} -> {"city":{"name":"Strasbourg"},"list":[{"dt":1714636800,"dt_txt":"2024-05-02 09:00:00",
//                                     "weather":[{"icon":"02d"}],"main":{"temp":15.0}}, ... 40 entries, 3 hours apart]}
//   GET weather/gfs.xml?_ll={lat},{lon} -> <previsions> with <echeance hour=".." timestamp="yyyy-MM-dd HH:00:00 UTC"> every
//                                     3 hours from today 02:00 UTC for 4 days, <temperature><level val="2m">K</level>…
// An unknown city answers 404; coordinates take the nearest city of the data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Telnorex.Server
{
    public static class WeatherApi
    {
        private const double Kelvin = 273.15;

        private static CityWeatherData City(ServerData data, string city) =>
            (data.Weather ?? new List<CityWeatherData>()).FirstOrDefault(c => string.Equals(c.City?.Trim(), city?.Split(',')[0].Trim(), StringComparison.OrdinalIgnoreCase));

        private static double Convert(double kelvin, string units)
        {
            switch ((units ?? "metric").ToLowerInvariant())
            {
                case "standard":
                case "kelvin":
                    return Math.Round(kelvin, 2);
                case "imperial":
                    return Math.Round((kelvin - Kelvin) * 9 / 5 + 32, 2);
                default:
                    return Math.Round(kelvin - Kelvin, 2);
            }
        }

        public static object Current(ServerData data, string city, string units)
        {
            var c = City(data, city);
            if (c == null) return null;
            return new { name = c.City, coord = new { lat = c.Lat, lon = c.Lon }, weather = new[] { new { icon = c.Icon } }, main = new { temp = Convert(c.CurrentK, units) } };
        }

        /// <summary>The forecast steps (UTC) of the city's daily profile, from the one in progress on.</summary>
        private static IEnumerable<(DateTime At, ForecastSlotData Slot)> Steps(CityWeatherData c, DateTime fromUtc, int days)
        {
            var slots = (c.Forecast ?? new List<ForecastSlotData>()).OrderBy(s => s.Hour).ToList();
            for (var d = 0; d < days; d++)
            {
                foreach (var slot in slots)
                {
                    var at = fromUtc.Date.AddDays(d).AddHours(slot.Hour);
                    yield return (at, slot);
                }
            }
        }

        public static object Forecast(ServerData data, string city, string units)
        {
            var c = City(data, city);
            if (c == null) return null;
            var now = DateTime.UtcNow;
            var list = Steps(c, now, 7).Where(s => s.At > now.AddHours(-3)).Take(40).Select(s => new
            {
                dt = new DateTimeOffset(s.At, TimeSpan.Zero).ToUnixTimeSeconds(),
                dt_txt = s.At.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                weather = new[] { new { icon = s.Slot.Icon ?? c.Icon } },
                main = new { temp = Convert(s.Slot.K, units), humidity = s.Slot.Humidity }
            }).ToList();
            return new { city = new { name = c.City, coord = new { lat = c.Lat, lon = c.Lon } }, cnt = list.Count, list };
        }

        /// <summary>
        /// The GFS XML of the city nearest to <paramref name="lat"/>, <paramref name="lon"/>, for the
        /// dates around the moment asked (today to today + 3 in UTC, so that the device's
        /// "tomorrow" is covered whatever its time zone). Every level is numeric.
        /// </summary>
        public static string Gfs(ServerData data, double lat, double lon)
        {
            var c = (data.Weather ?? new List<CityWeatherData>())
                .OrderBy(w => (w.Lat - lat) * (w.Lat - lat) + (w.Lon - lon) * (w.Lon - lon))
                .FirstOrDefault();
            if (c == null) return null;
            var now = DateTime.UtcNow;
            string N(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);
            XElement Level(string val, double v) => new XElement("level", new XAttribute("val", val), N(v));

            var root = new XElement("previsions",
                new XElement("request_state", "200"),
                new XElement("request_key", "local"),
                new XElement("message", "OK"),
                new XElement("model_run", "00"),
                new XElement("source", "internal:GFS:1"),
                Steps(c, now, 4).Select(s => new XElement("echeance",
                    new XAttribute("hour", N((s.At - now.Date).TotalHours)),
                    new XAttribute("timestamp", s.At.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC"),
                    new XElement("temperature",
                        Level("2m", s.Slot.K), Level("sol", s.Slot.K - 1.5), Level("500hPa", s.Slot.K - 30), Level("850hPa", s.Slot.K - 8)),
                    new XElement("pression", Level("niveau_de_la_mer", 101500)),
                    new XElement("pluie", new XAttribute("interval", "3h"), N(s.Slot.Rain)),
                    new XElement("pluie_convective", new XAttribute("interval", "3h"), "0"),
                    new XElement("humidite", Level("2m", s.Slot.Humidity)),
                    new XElement("vent_moyen", Level("10m", s.Slot.Wind)),
                    new XElement("vent_rafales", Level("10m", Math.Round(s.Slot.Wind * 1.8, 1))),
                    new XElement("vent_direction", Level("10m", 250)),
                    new XElement("iso_zero", "2500"),
                    new XElement("risque_neige", s.Slot.K < Kelvin ? "oui" : "non"),
                    new XElement("cape", "0"),
                    new XElement("nebulosite",
                        Level("haute", s.Slot.Clouds), Level("moyenne", s.Slot.Clouds), Level("basse", s.Slot.Clouds), Level("totale", s.Slot.Clouds)))));
            return new XDocument(new XDeclaration("1.0", "UTF-8", null), root).Declaration + "\n" + root;
        }
    }
}

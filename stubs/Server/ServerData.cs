// Local stand-in for the remote building API (Solsatra), the weather service, the FCM backoffice and the media host, which can't be had here: the data file's model, its loading (re-read when the file changes) and the hourly consumption readings generated from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Telnorex.Server
{
    public class ServerData
    {
        public List<ClientData> Clients { get; set; } = new List<ClientData>();
        public BuildingData Building { get; set; } = new BuildingData();
        public List<RoomData> Rooms { get; set; } = new List<RoomData>();
        public List<ApplianceData> Appliances { get; set; } = new List<ApplianceData>();
        public string Presence { get; set; }
        public Dictionary<string, SensorData> Sensors { get; set; } = new Dictionary<string, SensorData>();
        public ConsumptionData Consumption { get; set; } = new ConsumptionData();
        public List<AdviceCategoryData> Advices { get; set; } = new List<AdviceCategoryData>();
        public List<AnimationData> Animations { get; set; } = new List<AnimationData>();
        public List<CityWeatherData> Weather { get; set; } = new List<CityWeatherData>();
    }

    public class ClientData
    {
        public string Id { get; set; }
        public string Secret { get; set; }
    }

    public class BuildingData
    {
        public string ObjectId { get; set; }
        public string Name { get; set; }
        public double Co2PerKwh { get; set; }
        public double NeighbourFactor { get; set; } = 1;
    }

    public class RoomData
    {
        public string Uid { get; set; }
        /// <summary>Key the app matches (Constants.MainRoom, "bedroom…").</summary>
        public string Name { get; set; }
        public string Label { get; set; }
        public double? Temperature { get; set; }
    }

    public class ApplianceData
    {
        public string Uid { get; set; }
        /// <summary>LIG or SHU.</summary>
        public string Type { get; set; }
        public string Room { get; set; }
        /// <summary>Lights: on/off; shutters: open/closed.</summary>
        public string State { get; set; }
        public double Consumption { get; set; }
        public double Bonus { get; set; }
    }

    public class SensorData
    {
        public string Value { get; set; }
        public string Unit { get; set; }
    }

    public class ConsumptionData
    {
        public int Months { get; set; } = 13;
        public double Weekend { get; set; } = 1;
        public List<SlotData> Slots { get; set; } = new List<SlotData>();
        public Dictionary<string, double[]> Profiles { get; set; } = new Dictionary<string, double[]>();
        public List<SourceData> Sources { get; set; } = new List<SourceData>();
    }

    public class SlotData
    {
        public string Name { get; set; }
        public double Hours { get; set; }
    }

    public class SourceData
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Color { get; set; }
        public string Energy { get; set; }
        public double KwhPerDay { get; set; }
        public string Profile { get; set; }
        /// <summary>Seasonal amplitude: the daily value is multiplied by 1 + winter·cos(2π(day of year − 15)/365.25).</summary>
        public double Winter { get; set; }
    }

    public class AdviceCategoryData
    {
        public string Category { get; set; }
        public List<AdviceData> Advices { get; set; } = new List<AdviceData>();
    }

    public class AdviceData
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Duration { get; set; }
        public string Media { get; set; }
        public string Image { get; set; }
    }

    public class AnimationData
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
    }

    public class CityWeatherData
    {
        public string City { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public double CurrentK { get; set; }
        public string Icon { get; set; }
        public List<ForecastSlotData> Forecast { get; set; } = new List<ForecastSlotData>();
    }

    public class ForecastSlotData
    {
        public int Hour { get; set; }
        public double K { get; set; }
        public string Icon { get; set; }
        public double Humidity { get; set; }
        public double Wind { get; set; }
        public double Clouds { get; set; }
        public double Rain { get; set; }
    }

    /// <summary>
    /// Hourly kWh readings per source, from the first hour of the day <c>Months</c> months ago up to
    /// the current hour (local time), made from each source's daily amount, hourly profile, season
    /// and weekend factor. Sums use prefix sums.
    /// </summary>
    public class Readings
    {
        private readonly Dictionary<string, double[]> _prefix = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase);

        public DateTime Start { get; }
        /// <summary>Exclusive end: the hour after the current one.</summary>
        public DateTime End { get; }
        public DateTime Hour { get; }

        public Readings(ConsumptionData consumption, DateTime now)
        {
            Hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0);
            Start = now.Date.AddMonths(-Math.Max(1, consumption.Months));
            End = Hour.AddHours(1);
            var count = (int)(End - Start).TotalHours;
            foreach (var source in consumption.Sources)
            {
                double[] profile = null;
                if (source.Profile != null) consumption.Profiles.TryGetValue(source.Profile, out profile);
                if (profile == null || profile.Length != 24 || profile.Sum() <= 0) profile = Enumerable.Repeat(1.0, 24).ToArray();
                var weight = profile.Sum();
                var prefix = new double[count + 1];
                for (var i = 0; i < count; i++)
                {
                    var at = Start.AddHours(i);
                    var season = 1 + source.Winter * Math.Cos(2 * Math.PI * (at.DayOfYear - 15) / 365.25);
                    var weekend = at.DayOfWeek == DayOfWeek.Saturday || at.DayOfWeek == DayOfWeek.Sunday ? consumption.Weekend : 1;
                    var value = Math.Round(source.KwhPerDay * profile[at.Hour] / weight * season * weekend, 4);
                    prefix[i + 1] = prefix[i] + value;
                }
                _prefix[source.Name] = prefix;
            }
        }

        private int Index(DateTime at)
        {
            if (at <= Start) return 0;
            if (at >= End) return (int)(End - Start).TotalHours;
            return (int)Math.Ceiling((at - Start).TotalHours);
        }

        /// <summary>kWh of the readings whose hour starts in [from, to).</summary>
        public double Sum(string source, DateTime from, DateTime to)
        {
            if (!_prefix.TryGetValue(source, out var prefix) || to <= from) return 0;
            var a = Index(from);
            var b = Index(to);
            return b > a ? prefix[b] - prefix[a] : 0;
        }

        public double Sum(IEnumerable<string> sources, DateTime from, DateTime to) => sources.Sum(s => Sum(s, from, to));

        /// <summary>Readings of one source, hour by hour, in [from, to).</summary>
        public IEnumerable<(DateTime At, double Value)> Values(string source, DateTime from, DateTime to)
        {
            if (!_prefix.TryGetValue(source, out var prefix)) yield break;
            for (var i = Index(from); i < Index(to); i++)
                yield return (Start.AddHours(i), Math.Round(prefix[i + 1] - prefix[i], 4));
        }
    }

    /// <summary>
    /// The data file, loaded on first use and again whenever its write time or length changes, so
    /// a running server follows an edit. A file that fails to parse (e.g. half written) leaves the
    /// previous data in place.
    /// </summary>
    public class DataStore
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        private readonly object _lock = new object();
        private readonly Action<string> _log;
        private ServerData _data;
        private DateTime _stamp;
        private long _length;
        private Readings _readings;
        private ServerData _readingsData;

        public string Path { get; }

        public DataStore(string path, Action<string> log)
        {
            Path = System.IO.Path.GetFullPath(path);
            _log = log;
            Load(true);
        }

        public ServerData Current
        {
            get
            {
                lock (_lock)
                {
                    Load(false);
                    return _data;
                }
            }
        }

        /// <summary>The readings of the current data, made again each hour or after an edit.</summary>
        public Readings Readings
        {
            get
            {
                var data = Current;
                lock (_lock)
                {
                    var now = DateTime.Now;
                    if (_readings == null || _readingsData != data || _readings.Hour != new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0))
                    {
                        _readings = new Readings(data.Consumption ?? new ConsumptionData(), now);
                        _readingsData = data;
                    }
                    return _readings;
                }
            }
        }

        private void Load(bool first)
        {
            var info = new FileInfo(Path);
            if (!info.Exists)
            {
                if (first) throw new FileNotFoundException("Data file not found", Path);
                return;
            }
            if (!first && info.LastWriteTimeUtc == _stamp && info.Length == _length) return;
            try
            {
                var data = JsonSerializer.Deserialize<ServerData>(File.ReadAllText(Path), Options) ?? new ServerData();
                _data = data;
                _stamp = info.LastWriteTimeUtc;
                _length = info.Length;
                if (!first) _log($"data file changed, reloaded: {Path}");
            }
            catch (Exception ex) when (ex is JsonException || ex is IOException)
            {
                if (first) throw;
                // Not tried again until the file changes once more.
                _stamp = info.LastWriteTimeUtc;
                _length = info.Length;
                _log($"data file not readable, keeping the previous data: {ex.Message}");
            }
        }
    }
}

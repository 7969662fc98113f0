// Local stand-in for the remote building API (Solsatra), the weather service, the FCM backoffice and the media host, which can't be had here: the building API's answers (instants, sources, aggregations, advices, animations), computed from the data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Telnorex.Server
{
    /// <summary>
    /// Builds the JSON bodies of the building API. Types read in two shapes by the app carry both:
    /// instants have <c>data.objects[0]</c> (rooms and appliances) and <c>Instantaneous.Results</c>;
    /// advices have <c>data</c> and <c>AdviceCategories</c>; sources have <c>data.objects</c> and
    /// <c>Sources</c>. Dates are ISO-8601 local times without offset.
    /// </summary>
    public static class BuildingApi
    {
        private const string NeighbourPrefix = "data_consommation_voisins_";
        private const string HouseholdConsumption = "household_consumption";
        private const string BuildingConsumption = "building_consumption";

        public static string Iso(DateTime at) => at.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);

        private static string Num(double value) => value.ToString("0.####", CultureInfo.InvariantCulture);

        public static bool IsNeighbour(string source) => source != null && source.StartsWith(NeighbourPrefix, StringComparison.OrdinalIgnoreCase);

        #region Instants

        /// <summary>
        /// One instant answer for a type: <c>all</c> (light and shutter states), <c>light</c>,
        /// <c>shutter</c>, <c>temperature</c> (one result per room), <c>presence</c>, the per-appliance
        /// types (<c>consommation</c>, <c>bonus</c>, <c>carbon_footprint</c>, <c>building</c>,
        /// <c>housing</c>), the sensors computed from the readings (see <see cref="ComputedSensor"/>)
        /// and any sensor key of the data file. Any other type gives empty results.
        /// </summary>
        public static object Instants(ServerData data, Readings readings, string type)
        {
            var now = DateTime.Now;
            var at = Iso(now);
            var rooms = data.Rooms ?? new List<RoomData>();
            var appliances = (data.Appliances ?? new List<ApplianceData>()).Where(a => a.Uid != null).ToList();
            var mainRoom = rooms.FirstOrDefault()?.Name ?? string.Empty;
            var results = new List<object>();
            type = type ?? string.Empty;

            object Result(string sensorId, string room, string value, string unit) =>
                new { SensorId = sensorId, Room = room ?? string.Empty, Value = value, Unit = unit ?? string.Empty, TimeStamp = at };

            string StateValue(ApplianceData a) => a.State ?? "off";

            switch (type.ToLowerInvariant())
            {
                case "all":
                    results.AddRange(appliances.Where(a => IsType(a, "LIG") || IsType(a, "SHU")).Select(a => Result(a.Uid, a.Room, StateValue(a), null)));
                    break;
                case "light":
                    results.AddRange(appliances.Where(a => IsType(a, "LIG")).Select(a => Result(a.Uid, a.Room, StateValue(a), null)));
                    break;
                case "shutter":
                    results.AddRange(appliances.Where(a => IsType(a, "SHU")).Select(a => Result(a.Uid, a.Room, StateValue(a), null)));
                    break;
                case "temperature":
                    results.AddRange(rooms.Where(r => r.Temperature.HasValue).Select(r => Result("temperature_" + r.Name, r.Name, Num(r.Temperature.Value), "°C")));
                    break;
                case "presence":
                    if (!string.IsNullOrEmpty(data.Presence)) results.Add(Result("presence", mainRoom, data.Presence, null));
                    break;
                case "consommation":
                case "building":
                    results.AddRange(appliances.Where(a => a.Consumption != 0).Select(a => Result(type + "_" + a.Uid, a.Room, Num(type == "building" ? a.Consumption * data.Building.NeighbourFactor : a.Consumption), "kWh")));
                    break;
                case "bonus":
                    results.AddRange(appliances.Where(a => a.Bonus != 0).Select(a => Result("bonus_" + a.Uid, a.Room, Num(a.Bonus), "€")));
                    break;
                case "carbon_footprint":
                    results.AddRange(appliances.Where(a => a.Consumption != 0).Select(a => Result("carbon_footprint_" + a.Uid, a.Room, Num(a.Consumption * data.Building.Co2PerKwh), "kg")));
                    break;
                case "housing":
                    results.AddRange(rooms.Where(r => r.Temperature.HasValue).Select(r => Result("housing_" + r.Name, r.Name, Num(r.Temperature.Value), "°C")));
                    break;
                case "data_consommation_plusforteconsommation_annee":
                case "data_consommation_plusforteconsommation_mois":
                case "data_consommation_plusforteconsommation_sem":
                case "data_comparaisonvoisinsannee":
                case "data_comparaisonvoisinsmois":
                case "data_comparaisonvoisinssemaine":
                    var computed = ComputedSensor(data, readings, type.ToLowerInvariant(), now);
                    if (computed != null) results.Add(Result(type, string.Empty, computed, type.Contains("comparaison") ? "%" : null));
                    break;
                default:
                    var sensor = data.Sensors?.FirstOrDefault(s => string.Equals(s.Key, type, StringComparison.OrdinalIgnoreCase));
                    if (sensor?.Value != null) results.Add(Result(sensor.Value.Key, string.Empty, sensor.Value.Value.Value, sensor.Value.Value.Unit));
                    break;
            }

            return new
            {
                data = new { objects = new[] { BuildingObject(data, readings, now) } },
                Instantaneous = new { Results = results }
            };
        }

        private static bool IsType(ApplianceData a, string type) => string.Equals(a.Type, type, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The building object: its rooms and appliances, the meter first (today's household
        /// consumption from the readings), then the environment entry (totals), then the lights,
        /// shutters and the room temperature sensors.
        /// </summary>
        private static object BuildingObject(ServerData data, Readings readings, DateTime now)
        {
            var at = Iso(now);
            var rooms = data.Rooms ?? new List<RoomData>();
            var appliances = (data.Appliances ?? new List<ApplianceData>()).Where(a => a.Uid != null).ToList();
            var building = data.Building ?? new BuildingData();
            var totalConsumption = appliances.Sum(a => a.Consumption);
            var totalBonus = appliances.Sum(a => a.Bonus);
            var household = (data.Consumption?.Sources ?? new List<SourceData>()).Where(s => !IsNeighbour(s.Name)).Select(s => s.Name);
            var meter = Math.Round(readings.Sum(household, now.Date, now.Date.AddDays(1)), 3);

            string RoomUid(string name) => rooms.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))?.Uid;

            var list = new List<object>
            {
                new
                {
                    uid = "meter", parent_uid = (string)null, appliance_type_uid = "MTR", status_uid = "Meter", state = "on", at,
                    consumption = new { value = meter, at }
                },
                new
                {
                    uid = "environment", parent_uid = (string)null, appliance_type_uid = "ENV", status_uid = "EnvironmentTemperature", state = "on", at,
                    consumption = new { value = Math.Round(totalConsumption, 4), at },
                    bonus = new { value = Math.Round(totalBonus, 4), percentage = 100 },
                    carbon_footprint = new { value = Math.Round(totalConsumption * building.Co2PerKwh, 4), at },
                    building = new { value = Math.Round(totalConsumption * building.NeighbourFactor, 4) }
                }
            };
            foreach (var a in appliances)
            {
                var shutter = IsType(a, "SHU");
                list.Add(new
                {
                    uid = a.Uid,
                    parent_uid = RoomUid(a.Room),
                    appliance_type_uid = a.Type,
                    status_uid = shutter ? "Shutter" : "Light",
                    // Shutters count as "on" when closed, the same count the home tile shows.
                    state = shutter ? (string.Equals(a.State?.Trim(), "closed", StringComparison.OrdinalIgnoreCase) ? "on" : "off") : a.State,
                    at,
                    consumption = new { value = a.Consumption, at },
                    bonus = new { value = a.Bonus, percentage = totalBonus == 0 ? 0 : Math.Round(a.Bonus / totalBonus * 100, 1) },
                    carbon_footprint = new { value = Math.Round(a.Consumption * building.Co2PerKwh, 4), at },
                    building = new { value = Math.Round(a.Consumption * building.NeighbourFactor, 4) }
                });
            }
            foreach (var r in rooms.Where(r => r.Temperature.HasValue))
            {
                list.Add(new
                {
                    uid = "sensor-" + r.Name, parent_uid = r.Uid, appliance_type_uid = "TMP", status_uid = "Temperature", state = "on", at,
                    temperature = new { value = r.Temperature.Value }
                });
            }

            return new
            {
                uid = building.ObjectId,
                name = building.Name,
                rooms = rooms.Select(r => new
                {
                    uid = r.Uid,
                    name = r.Label ?? r.Name,
                    sensor_uid = r.Temperature.HasValue ? "sensor-" + r.Name : null,
                    appliances = appliances.Where(a => string.Equals(a.Room, r.Name, StringComparison.OrdinalIgnoreCase)).Select(a => (object)new { uid = a.Uid })
                        .Concat(r.Temperature.HasValue ? new object[] { new { uid = "sensor-" + r.Name } } : new object[0])
                        .ToList()
                }).ToList(),
                appliances = list
            };
        }

        #endregion

        #region Sources and aggregations

        private static List<SourceData> Sources(ServerData data) => data.Consumption?.Sources ?? new List<SourceData>();

        /// <summary>
        /// The sources with their slots (Gen A: <c>data.objects[0].sources</c>, plus yesterday's
        /// readings of each household source in 6-hour steps under <c>applianceInterval</c>) and the
        /// plain name list (Gen B: <c>Sources</c>).
        /// </summary>
        public static object SourcesAnswer(ServerData data, Readings readings)
        {
            var sources = Sources(data);
            var slots = data.Consumption?.Slots ?? new List<SlotData>();
            var begin = DateTime.Today.AddDays(-1);
            var end = DateTime.Today;
            var intervals = sources.Where(s => !IsNeighbour(s.Name)).Select(s => new
            {
                interval = new { begin = Iso(begin), end = Iso(end) },
                data = new
                {
                    values = Enumerable.Range(0, 4).Select(i => new
                    {
                        appliance_name = s.Label ?? s.Name,
                        at = Iso(begin.AddHours(6 * i)),
                        value = Math.Round(readings.Sum(s.Name, begin.AddHours(6 * i), begin.AddHours(6 * i + 6)), 3)
                    }).ToList()
                }
            }).ToList();

            return new
            {
                data = new
                {
                    objects = new[]
                    {
                        new
                        {
                            sources = sources.Select(s => new { source_name = s.Name, stats = slots.Select(t => new { name = t.Name, hours = t.Hours }).ToList() }).ToList(),
                            applianceInterval = intervals
                        }
                    }
                },
                Sources = sources.Select(s => s.Name).ToList()
            };
        }

        /// <summary>
        /// The sources a name stands for: one source, <c>household_consumption</c> (every household
        /// source) or <c>building_consumption</c> (every neighbours' source).
        /// </summary>
        private static List<SourceData> Expand(ServerData data, string source)
        {
            var sources = Sources(data);
            if (string.Equals(source, HouseholdConsumption, StringComparison.OrdinalIgnoreCase)) return sources.Where(s => !IsNeighbour(s.Name)).ToList();
            if (string.Equals(source, BuildingConsumption, StringComparison.OrdinalIgnoreCase)) return sources.Where(s => IsNeighbour(s.Name)).ToList();
            return sources.Where(s => string.Equals(s.Name, source, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Gen A donut: <c>{source}/yearDonut/{yyyy}</c>, <c>monthDonut/{yyyy_MM}</c>,
        /// <c>weekDonut/{yyyy}-w{week}</c> (week number as the current culture counts it). One object
        /// per source the name stands for, valued with the sum of its readings over the period.
        /// Null when the period can't be read.
        /// </summary>
        public static object Donut(ServerData data, Readings readings, string source, string kind, string period)
        {
            if (!DonutPeriod(kind, period, out var from, out var to)) return null;

            var objects = Expand(data, source).Select(s => new
            {
                source_name = s.Name,
                source_type = IsNeighbour(s.Name) ? "building" : "condo",
                chart_type = "Donut",
                value = Math.Round(readings.Sum(s.Name, from, to), 3),
                appliance_type = new[] { new { brand_name = s.Label ?? s.Name, brand_label = s.Label ?? s.Name, energy = s.Energy, color = s.Color } }
            }).ToList();
            return new { data = new { objects } };
        }

        /// <summary>[from, to) of a donut period, or false when the period can't be read.</summary>
        private static bool DonutPeriod(string kind, string period, out DateTime from, out DateTime to)
        {
            from = to = default;
            switch (kind.ToLowerInvariant())
            {
                case "yeardonut":
                    if (!int.TryParse(period, NumberStyles.None, CultureInfo.InvariantCulture, out var year) || year < 1 || year > 9998) return false;
                    from = new DateTime(year, 1, 1);
                    to = from.AddYears(1);
                    break;
                case "monthdonut":
                    if (!DateTime.TryParseExact(period, new[] { "yyyy_MM", "yyyy-MM", "yyyy_M" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out from)) return false;
                    to = from.AddMonths(1);
                    break;
                case "weekdonut":
                    var parts = period.Split(new[] { "-w", "-W" }, StringSplitOptions.None);
                    if (parts.Length != 2 || !int.TryParse(parts[0], out var weekYear) || !int.TryParse(parts[1], out var week) || weekYear < 2 || weekYear > 9998) return false;
                    var culture = CultureInfo.CurrentCulture;
                    var days = Enumerable.Range(-7, 380).Select(d => new DateTime(weekYear, 1, 1).AddDays(d))
                        .Where(d => d.Year == weekYear && culture.Calendar.GetWeekOfYear(d, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek) == week)
                        .ToList();
                    if (days.Count == 0) return false;
                    from = days.Min();
                    to = days.Max().AddDays(1);
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The sensors computed from the readings, over the period the app asks its donut for (this
        /// year, this month, this week). <c>data_consommation_plusforteconsommation_annee|_mois|_sem</c>:
        /// the label, in lower case, of the household source with the most kWh.
        /// <c>data_comparaisonvoisinsannee|mois|semaine</c>: (neighbours − household) / neighbours × 100,
        /// one decimal, positive when the household uses less, capped at 100, 100 when the neighbours
        /// used nothing (the details page's rule). Null, and no result, without household sources.
        /// </summary>
        private static string ComputedSensor(ServerData data, Readings readings, string sensor, DateTime now)
        {
            var culture = CultureInfo.CurrentCulture;
            var week = culture.Calendar.GetWeekOfYear(now, culture.DateTimeFormat.CalendarWeekRule, culture.DateTimeFormat.FirstDayOfWeek);
            var ok = sensor.EndsWith("annee") ? DonutPeriod("yeardonut", now.Year.ToString(CultureInfo.InvariantCulture), out var from, out var to)
                : sensor.EndsWith("mois") ? DonutPeriod("monthdonut", now.ToString("yyyy_MM", CultureInfo.InvariantCulture), out from, out to)
                : DonutPeriod("weekdonut", $"{now.Year}-w{week}", out from, out to);
            var household = Expand(data, HouseholdConsumption);
            if (!ok || household.Count == 0) return null;
            if (sensor.StartsWith("data_consommation_plusforteconsommation"))
                return (household.OrderByDescending(s => readings.Sum(s.Name, from, to)).First().Label ?? string.Empty).ToLowerInvariant();

            var mine = readings.Sum(household.Select(s => s.Name), from, to);
            var neighbours = readings.Sum(Expand(data, BuildingConsumption).Select(s => s.Name), from, to);
            var percent = neighbours == 0 ? 100 : Math.Min(100, Math.Abs(neighbours - mine) / neighbours * 100);
            return (mine > neighbours ? -percent : percent).ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gen A combo: the readings of <c>aggregation_source</c> from the start of
        /// <c>aggregation_begin</c> to the end of <c>aggregation_end</c>, summed per
        /// <c>aggregation_slot</c> (year, month, week, day or hour; anything else gives one total).
        /// </summary>
        public static object Combo(ServerData data, Readings readings, IDictionary<string, string> pairs)
        {
            pairs.TryGetValue("aggregation_source", out var source);
            pairs.TryGetValue("aggregation_slot", out var slot);
            var from = ParseDate(pairs.TryGetValue("aggregation_begin", out var b) ? b : null) ?? readings.Start;
            var to = ParseDate(pairs.TryGetValue("aggregation_end", out var e) ? e : null) ?? DateTime.Today;
            if (to.TimeOfDay == TimeSpan.Zero) to = to.AddDays(1);

            var objects = Expand(data, source).Select(s => new
            {
                source_name = s.Name,
                source_type = IsNeighbour(s.Name) ? "building" : "condo",
                chart_type = "Combo",
                color_map = new { solid_color = s.Color },
                appliance_type = Array.Empty<object>(),
                data = new
                {
                    series = Buckets(slot, from, to).Select(p => new
                    {
                        value = Math.Round(readings.Sum(s.Name, p.From, p.To), 3),
                        label = (string)null,
                        category = Iso(p.From),
                        appliance_category = s.Energy
                    }).ToList()
                }
            }).ToList();
            return new { data = new { objects } };
        }

        /// <summary>
        /// Gen B aggregated series: <c>Aggregated.Results</c> (one per step from <c>start</c> to
        /// <c>stop</c>) and <c>Aggregated.Total</c>. <c>condo/type/{source}</c> answers with the
        /// neighbours' source matching a household one.
        /// </summary>
        public static object Aggregated(ServerData data, Readings readings, string kind, string source, string step, string start, string stop)
        {
            if (string.Equals(kind, "type", StringComparison.OrdinalIgnoreCase) && !IsNeighbour(source) && source != null && source.StartsWith("power_", StringComparison.OrdinalIgnoreCase))
                source = NeighbourPrefix + source.Substring("power_".Length);
            var names = Expand(data, source).Select(s => s.Name).ToList();
            var from = ParseDate(start) ?? readings.Start;
            var to = ParseDate(stop) ?? DateTime.Now;
            var results = names.Count == 0
                ? new List<object>()
                : Buckets(step, from, to).Select(p => (object)new { Timestamp = Iso(p.From), Value = Math.Round(readings.Sum(names, p.From, p.To), 3) }).ToList();
            return new { Aggregated = new { Total = Math.Round(readings.Sum(names, from, to), 3), Results = results } };
        }

        private static DateTime? ParseDate(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            var formats = new[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd", "yyyy-MM-dd HH:mm" };
            if (DateTime.TryParseExact(value.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)) return d;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : (DateTime?)null;
        }

        /// <summary>Calendar steps covering [from, to), the first and last cut to the range.</summary>
        private static IEnumerable<(DateTime From, DateTime To)> Buckets(string step, DateTime from, DateTime to)
        {
            if (to <= from) yield break;
            Func<DateTime, DateTime> floor;
            Func<DateTime, DateTime> next;
            switch ((step ?? string.Empty).ToLowerInvariant())
            {
                case "year":
                    floor = d => new DateTime(d.Year, 1, 1); next = d => d.AddYears(1); break;
                case "month":
                    floor = d => new DateTime(d.Year, d.Month, 1); next = d => d.AddMonths(1); break;
                case "week":
                    floor = d => d.Date.AddDays(-(((int)d.DayOfWeek + 6) % 7)); next = d => d.AddDays(7); break;
                case "day":
                    floor = d => d.Date; next = d => d.AddDays(1); break;
                case "hour":
                    floor = d => new DateTime(d.Year, d.Month, d.Day, d.Hour, 0, 0); next = d => d.AddHours(1); break;
                default:
                    yield return (from, to);
                    yield break;
            }
            for (var p = floor(from); p < to; p = next(p))
            {
                var a = p < from ? from : p;
                var b = next(p) > to ? to : next(p);
                yield return (a, b);
            }
        }

        #endregion

        #region Advices, animations

        /// <summary>
        /// The advices under both keys (<c>data</c> and <c>AdviceCategories</c>). <c>ImageName</c>
        /// is the base64 image address (its 9th '/' segment is the file name), <c>ThumbnailUrl</c>
        /// and <c>Url</c> point at the media host.
        /// </summary>
        public static object Advices(ServerData data, string baseUrl)
        {
            var categories = (data.Advices ?? new List<AdviceCategoryData>()).Select(c => new
            {
                CategoryName = c.Category,
                Advices = (c.Advices ?? new List<AdviceData>()).Select(a => new
                {
                    a.Id,
                    a.Title,
                    a.Description,
                    a.Type,
                    a.Duration,
                    Url = a.Media == null ? null : $"{baseUrl}media/advices/{a.Media}",
                    ThumbnailUrl = a.Image == null ? null : $"{baseUrl}media/advices/{a.Image}",
                    ImageName = a.Image == null ? null : $"{baseUrl}api/v1/admin/advices/images/{a.Image}"
                }).ToList()
            }).ToList();
            return new { data = categories, AdviceCategories = categories };
        }

        /// <summary>The mascot clips, each with the address of its file on the media host.</summary>
        public static object Animations(ServerData data, string baseUrl)
        {
            var animations = (data.Animations ?? new List<AnimationData>()).Select(a => new
            {
                a.Name,
                a.Title,
                a.Type,
                Path = $"{baseUrl}media/animations/{a.Name}"
            }).ToList();
            return new { Animations = animations, data = animations };
        }

        /// <summary>The savings sensors of the data file.</summary>
        public static object Savings(ServerData data)
        {
            var savings = (data.Sensors ?? new Dictionary<string, SensorData>())
                .Where(s => s.Key.StartsWith("data_economies", StringComparison.OrdinalIgnoreCase))
                .Select(s => new { SensorId = s.Key, s.Value.Value, s.Value.Unit, TimeStamp = Iso(DateTime.Now) })
                .ToList();
            return new { Savings = savings };
        }

        #endregion
    }
}

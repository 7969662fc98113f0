/*
 * Talks to a remote building-automation API through one shared HttpClient and copies what it
 * returns into the local database through DatabaseManagerService. Login gets a bearer token and
 * then an automation token, and SetRequestHeaders writes both onto the shared client, which every
 * later request reuses; CheckConnection repeats the token step when a probe request fails.
 * GetConsumptionData is the refresh entry point: it clears the year, month and week tables,
 * reloads sources and intervals once a day has passed, then fills the tables through the donut and
 * combo writers. The GetSaved* methods read those tables back, filtered by source and chart type,
 * and most network and database calls log exceptions and return empty results instead of throwing.
 */
using Telnorex.Business;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telnorex.Services
{
    public partial class SolsatraService
    {
        private static string SolsatraServerUri => Enviroment.ServerUri;
        /// <summary>
        /// Created in the constructor and used for every local read and write. It stays null if
        /// that construction threw.
        /// </summary>
        private readonly DatabaseManagerService _databaseManagerService;
        private DateTime _now;
        private DateTime _startTime;
        private DateTime _stopTime;
        /// <summary>
        /// Static, so it is shared by every instance of the service: headers set through
        /// SetRequestHeaders apply to requests sent by any instance, and a token change is seen
        /// everywhere at once.
        /// </summary>
        private static HttpClient _client = new HttpClient();
        private readonly JsonSerializer _serializer;
        /// <summary>
        /// Shaped like the "on/total" strings built by GetLightsToString and GetShuttersToString.
        /// It is returned when there are no matching appliances or when reading them fails.
        /// </summary>
        private const string DefaultValueLightsAndShutters = "0/0";
        private const string DefaultRoomName = "Inconnu";
        private const string DefaultRoomTemperature = "?";
        private const string DefaultValue = "?";

        /// <summary>
        /// If either construction throws, the exception is only logged and the field stays null.
        /// The combo writers test _databaseManagerService for null and return, and the Saved*
        /// readers with a catch return empty lists. GetSavedAdvices and GetSourcesToDisplay have no
        /// catch, so they would throw a NullReferenceException to their caller.
        /// </summary>
        public SolsatraService()
        {
            try
            {
                _databaseManagerService = new DatabaseManagerService();
                _serializer = new JsonSerializer();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        #region Login API

        /// <summary>
        /// Posts an empty body to the token URL and, on success, stores "Bearer " plus access_token
        /// in Constants.AuthenticationToken. It builds its own client, so its headers never touch
        /// the shared _client. There is no catch, so network or JSON errors reach the caller: Login
        /// lets them through, and CheckConnection logs them.
        /// </summary>
        private async Task GetAuthToken()
        {
            var handler = new HttpClientHandler
            {
                ClientCertificateOptions = ClientCertificateOption.Manual
            };

            var env = Enviroment.Debug;
            // Disposed when this method ends, and the handler with it.
            using var httpClient = new HttpClient(handler);
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");

            // ClientId is concatenated straight onto LoginTokenUrl with no separator, and the
            // secret follows as a client_secret query parameter, so both credentials travel in the
            // address itself.
            var url = $"{env.LoginTokenUrl}{env.ClientId}&client_secret={env.ClientSecret}";

            var response = await httpClient.PostAsync(url, null);

            // A non-success status returns without changing Constants.AuthenticationToken, so
            // later requests keep sending whatever token was stored before.
            if (!response.IsSuccessStatusCode) return;
            using (var responseStream = await response.Content.ReadAsStreamAsync())
            {
                using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                {
                    var serializer = new JsonSerializer();
                    var newLogin = serializer.Deserialize<LoginToken>(reader);
                    // The prefix is added here, so SetRequestHeaders copies the value into the
                    // Authorization header unchanged. A null access_token would leave just "Bearer
                    // " stored.
                    Constants.AuthenticationToken = $"Bearer {newLogin.access_token}";
                }
            }
        }

        /// <summary>
        /// The order matters. GetAuthToken runs first so that SetRequestHeaders puts the new bearer
        /// token on the shared client. The automation-token header still carries the previous
        /// LoginToken, or none, for this one request. The method returns true only when the GET
        /// succeeds and its token is stored, and false on a non-success status. Exceptions,
        /// including those from GetAuthToken, propagate because there is no catch.
        /// </summary>
        public async Task<bool> Login()
        {
            await GetAuthToken();
            var env = Enviroment.Debug;
            SetRequestHeaders();
            // ApiClientId is appended directly to the Login endpoint to form the request address.
            var uri = new Uri($"{env.Endpoints.Login}{Constants.ApiClientId}");
            var response = await _client.GetAsync(uri);
            if (!response.IsSuccessStatusCode) return false;
            using (var responseStream = await response.Content.ReadAsStreamAsync())
            {
                using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                {
                    var serializer = new JsonSerializer();
                    var newLogin = serializer.Deserialize<Login>(reader);
                    // SetRequestHeaders sends this value as automation-token, and
                    // GetConsumptionData refuses to run while it is null or empty.
                    Constants.LoginToken = newLogin.token;
                    return true;
                }
            }
        }

        /// <summary>
        /// Reads both tokens from Constants at the moment it is called, so it must run after any
        /// token update. Requests already sent keep the old values. It is static because it edits
        /// the static _client.
        /// </summary>
        private static void SetRequestHeaders()
        {
            // TryAddWithoutValidation adds a value next to any existing one for the same header, so
            // the previous tokens are removed first and each header holds the current one only.
            _client.DefaultRequestHeaders.Remove("Authorization");
            _client.DefaultRequestHeaders.Remove("automation-token");
            _client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", Constants.AuthenticationToken);
            _client.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            _client.DefaultRequestHeaders.TryAddWithoutValidation("automation-token", Constants.LoginToken);
        }
        #endregion
        #region Connection
        /// <summary>
        /// Only GetLightsToString and GetShuttersToString call this, so other requests depend on an
        /// earlier Login or check having set valid headers. Any exception, including one thrown by
        /// GetAuthToken, is logged and swallowed, and the caller goes on with whatever headers the
        /// client holds.
        /// </summary>
        private async Task CheckConnection()
        {
            try
            {
                // The building consumption endpoint serves as a probe. A non-success status fetches
                // a new token into Constants.AuthenticationToken and puts it on the client.
                var response = await _client.GetAsync(Enviroment.Debug.Endpoints.BuildingConsumption);
                if (!response.IsSuccessStatusCode)
                {
                    await GetAuthToken();
                    SetRequestHeaders();
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }
        #endregion

        #region Advices

        /// <summary>
        /// Reads straight from the database with no catch, so a database error reaches the caller.
        /// </summary>
        public List<AdviceCategoryEntity> GetSavedAdvices()
        {
            return _databaseManagerService.GetAdviceCategories();
        }

        /// <summary>
        /// True when the last advice download is ten days old or more, because the comparison is
        /// &lt;=. For example, a download nine days ago gives false, and one exactly ten days ago
        /// gives true.
        /// </summary>
        public static bool AreAdvicesNotRefreshed()
        {
            return Settings.DateTimeDownloadAdvices <= DateTime.Now.AddDays(-10);
        }
        #endregion

        #region Savings

        /// <summary>
        /// Uses the shared client's current headers without calling CheckConnection first. A
        /// non-success status and any exception both yield a new, empty SavingsRootObject, so the
        /// return value alone can't tell a failure from an empty answer.
        /// </summary>
        public async Task<SavingsRootObject> GetSavings()
        {
            try
            {
                var env = Enviroment.Debug;
                var response = await _client.GetAsync(env.Endpoints.Savings);
                if (!response.IsSuccessStatusCode) return new SavingsRootObject();
                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                    {
                        var serializer = new JsonSerializer();
                        return serializer.Deserialize<SavingsRootObject>(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new SavingsRootObject();
            }
        }
        #endregion

        #region Lights and Shutters

        /// <summary>
        /// Formats the lighting appliances as on-count/total. For example, five LIG appliances with
        /// two in state "on" give "2/5". The state test is an exact, case-sensitive match on "on".
        /// An empty list gives "0/0", and so does any exception while reaching objects[0], such as
        /// an empty objects list.
        /// </summary>
        public async Task<string> GetLightsToString()
        {
            await CheckConnection();
            try
            {
                var instant = await GetLights();
                return (instant.data.objects[0].appliances == null || instant.data.objects[0].appliances.Count == 0) ? DefaultValueLightsAndShutters : $"{instant.data.objects[0].appliances.Count(x => x.state == "on")}/{instant.data.objects[0].appliances.Count}";
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return DefaultValueLightsAndShutters;
            }
        }

        /// <summary>
        /// Fetches the full instant snapshot for the configured object and trims objects[0] in
        /// place before returning it. Rooms are kept only if they have at least one appliance, and
        /// only lighting appliances are kept. Any further objects come back exactly as the server
        /// sent them.
        /// </summary>
        public async Task<InstantRootObject> GetLights()
        {
            try
            {
                var env = Enviroment.Debug;
                var url = string.Format($"{env.Endpoints.Instants}{Constants.ApiObjectId}/all")
                    .Replace("{client_id}", Constants.ApiClientId)
                    .Replace("{object_id}", Constants.ApiObjectId);

                // A malformed address makes new Uri throw; the catch turns that into an empty
                // InstantRootObject, the same result as a non-success status.
                var response = await _client.GetAsync(new Uri(url));
                if (!response.IsSuccessStatusCode) return new InstantRootObject();

                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                    {
                        var serializer = new JsonSerializer();
                        var instant = serializer.Deserialize<InstantRootObject>(reader);
                        // A null rooms list becomes an empty list rather than staying null, so
                        // callers can enumerate rooms without a null check. A room whose
                        // appliances list is null or empty is dropped.
                        instant.data.objects[0].rooms = instant.data.objects[0].rooms == null ? new List<Room>() : instant.data.objects[0].rooms.Where(x => x.appliances != null && x.appliances.Any()).ToList();
                        // Only lighting ("LIG") appliances are kept. Every other type is dropped
                        // before the caller counts states.
                        instant.data.objects[0].appliances = instant.data.objects[0].appliances == null ? new List<Appliance>() : instant.data.objects[0].appliances.Where(x => x.appliance_type_uid == "LIG").ToList();
                        return instant;
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new InstantRootObject();
            }
        }

        /// <summary>
        /// Uses the same on/total formatting as GetLightsToString, but over the shutter list. For
        /// example, three SHU appliances with one whose state is exactly "on" give "1/3". Failures
        /// and empty lists give "0/0".
        /// </summary>
        public async Task<string> GetShuttersToString()
        {
            await CheckConnection();
            try
            {
                var instant = await GetShutters();
                return (instant.data.objects[0].appliances == null || instant.data.objects[0].appliances.Count == 0) ? DefaultValueLightsAndShutters : $"{instant.data.objects[0].appliances.Count(x => x.state == "on")}/{instant.data.objects[0].appliances.Count}";
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return DefaultValueLightsAndShutters;
            }
        }

        /// <summary>
        /// Requests the same snapshot as GetLights. The only difference is the appliance type kept,
        /// "SHU" instead of "LIG", so showing both lights and shutters downloads the snapshot
        /// twice.
        /// </summary>
        public async Task<InstantRootObject> GetShutters()
        {
            try
            {
                var env = Enviroment.Debug;
                var url = string.Format($"{env.Endpoints.Instants}{Constants.ApiObjectId}/all")
                    .Replace("{client_id}", Constants.ApiClientId)
                    .Replace("{object_id}", Constants.ApiObjectId);

                var response = await _client.GetAsync(new Uri(url));
                if (!response.IsSuccessStatusCode) return new InstantRootObject();

                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                    {
                        var serializer = new JsonSerializer();
                        var instant = serializer.Deserialize<InstantRootObject>(reader);
                        instant.data.objects[0].rooms = instant.data.objects[0].rooms == null ? new List<Room>() : instant.data.objects[0].rooms.Where(x => x.appliances != null && x.appliances.Any()).ToList();
                        // A null appliances list becomes empty, which GetShuttersToString turns
                        // into "0/0".
                        instant.data.objects[0].appliances = instant.data.objects[0].appliances == null ? new List<Appliance>() : instant.data.objects[0].appliances.Where(x => x.appliance_type_uid == "SHU").ToList();
                        return instant;
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new InstantRootObject();
            }
        }
        #endregion

        #region Instantaneous

        /// <summary>
        /// True once a day or more has passed since DateTimeDownloadInstantaneous. For example, a
        /// download 23 hours ago gives false, and one 25 hours ago gives true.
        /// </summary>
        public static bool AreInstantaneousDataNotRefresh()
        {
            return Settings.DateTimeDownloadInstantaneous <= DateTime.Now.AddDays(-1);
        }

        /// <summary>
        /// Returns the rows GetSources adds, one per sensor reading. A database failure is logged
        /// and gives an empty list, the same result as having no rows.
        /// </summary>
        public List<ConsumptionInstantaneousEntity> GetSavedConsumptionInstantaneous()
        {
            try
            {

                return _databaseManagerService.GetConsumptionInstants();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new List<ConsumptionInstantaneousEntity>();
            }
        }

        /// <summary>
        /// Uses the same catch-and-empty pattern as the consumption reader. A logged failure and an
        /// empty table look alike to the caller.
        /// </summary>
        public List<BonusInstantaneousEntity> GetSavedBonusInstantaneous()
        {
            try
            {
                return _databaseManagerService.GetBonusInstants();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new List<BonusInstantaneousEntity>();
            }
        }

        /// <summary>
        /// A database exception is logged and an empty list is returned, so the caller never sees
        /// the error.
        /// </summary>
        public List<CarbonFootprintInstantaneousEntity> GetSavedCarbonFootprintInstantaneous()
        {
            try
            {
                return _databaseManagerService.GetCarbonFootprintInstants();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new List<CarbonFootprintInstantaneousEntity>();
            }
        }

        /// <summary>
        /// Same pattern: a failure is logged and reported as no building rows.
        /// </summary>
        public List<BuildingInstantaneousEntity> GetSavedBuildingInstantaneous()
        {
            try
            {
                return _databaseManagerService.GetBuildingInstants();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new List<BuildingInstantaneousEntity>();
            }
        }

        /// <summary>
        /// Same pattern: a failure is logged and reported as no housing rows.
        /// </summary>
        public List<HousingInstantaneousEntity> GetSavedHousingInstantaneous()
        {
            try
            {
                return _databaseManagerService.GetHousingInstants();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new List<HousingInstantaneousEntity>();
            }
        }
        #endregion

        #region Aggregated data

        /// <summary>
        /// Convert a source name to the equivalent name to display to the Customer
        /// </summary>
        /// <param name="source">Source name</param>
        /// <returns></returns>
        public string SourceNameToDisplayName(string source)
        {
            // The seven power_* names map one-to-one onto labels that SourceDisplayNameToName maps
            // back, so a round trip returns the input. Any other string passes through unchanged,
            // and so does null, which falls to default. For example, "caldabex" stays "caldabex".
            switch (source)
            {
                case "power_lighting":
                    return "Éclairage";
                case "power_common":
                    return "Techniques";
                case "power_heating":
                    return "Chauffage";
                case "power_hotwater":
                    return "Eau chaude";
                case "power_slots_livingroom":
                    return "Séjour";
                case "power_slots_kitchen":
                    return "Cuisine";
                case "power_slots_others":
                    return "Autres prises";
                default:
                    return source;
            }
        }

        /// <summary>
        /// Convert a source name to the equivalent name in building source
        /// </summary>
        /// <param name="source">Source name</param>
        /// <returns></returns>
        public string SourceNameToBuildingSourceName(string source)
        {
            // Each power_* name maps to the matching data_consommation_voisins_* name. An input
            // already in that form, as GetConsumptionData passes to the building writers, hits
            // default and comes back as is, which is what lets those writers match their stored
            // source rows.
            switch (source)
            {
                case "power_lighting":
                    return "data_consommation_voisins_lighting";
                case "power_common":
                    return "data_consommation_voisins_common";
                case "power_heating":
                    return "data_consommation_voisins_heating";
                case "power_hotwater":
                    return "data_consommation_voisins_hotwater";
                case "power_slots_livingroom":
                    return "data_consommation_voisins_slots_livingroom";
                case "power_slots_kitchen":
                    return "data_consommation_voisins_slots_kitchen";
                case "power_slots_others":
                    return "data_consommation_voisins_slots_others";
                default:
                    return source;
            }
        }

        /// <summary>
        /// Convert a source name to the equivalent source name
        /// </summary>
        /// <param name="source">Source name</param>
        /// <returns></returns>
        public string SourceDisplayNameToName(string source)
        {
            // Inverse of SourceNameToDisplayName. The donut and combo writers use it to turn an
            // appliance type's brand_name back into a power_* name; for example, "Chauffage" gives
            // "power_heating". A brand_name that isn't one of the seven labels is stored
            // unchanged. The match is exact, so "Éclairage" must carry its accent.
            switch (source)
            {
                case "Éclairage":
                    return "power_lighting";
                case "Techniques":
                    return "power_common";
                case "Chauffage":
                    return "power_heating";
                case "Eau chaude":
                    return "power_hotwater";
                case "Séjour":
                    return "power_slots_livingroom";
                case "Cuisine":
                    return "power_slots_kitchen";
                case "Autres prises":
                    return "power_slots_others";
                default:
                    return source;
            }
        }

        /// <summary>
        /// Get list of all sources to display
        /// </summary>
        /// <returns>All names of sources</returns>
        public List<string> GetSourcesToDisplay()
        {
            // "Tout" is always the first entry. It is the value GetSavedComboYearAggregate treats
            // as "all sources". "caldabex" never appears in this list.
            var toDisplay = new List<string> { "Tout" };
            // Sources are listed in database order, so a name stored twice is shown twice. Names
            // outside the seven known ones appear under their raw name.
            foreach (var source in _databaseManagerService.GetSources().Where(source => source.Name != "caldabex"))
            {
                toDisplay.Add(SourceNameToDisplayName(source.Name));
            }
            return toDisplay;
        }

        /// <summary>
        /// Downloads the source catalogue and writes several kinds of rows: a SourceEntity with its
        /// IntervalEntity rows for each source, and for each appliance interval its individual
        /// readings plus one average. GetConsumptionData clears only sources and intervals before
        /// calling this, so the instant and appliance-interval rows keep accumulating. The refresh
        /// stamp is written only after the whole response is processed; an exception keeps the rows
        /// written so far and the old stamp.
        /// </summary>
        public async Task GetSources()
        {
            try
            {
                var response = await _client.GetAsync(Enviroment.Debug.Endpoints.Sources);
                if (!response.IsSuccessStatusCode) return;
                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                    {
                        var serializer = new JsonSerializer();
                        var sources = serializer.Deserialize<GenericObject>(reader);
                        foreach (var source in sources.data.objects)
                        {
                            if (source.sources != null)
                            {
                                foreach (var item in source.sources)
                                {
                                    // One source row is added per entry; GetConsumptionData clears
                                    // the sources and intervals before a refresh.
                                    _databaseManagerService.AddSources(new List<SourceEntity> { new SourceEntity { Name = item.source_name } });
                                    // A null stats list throws here. The outer catch logs it and
                                    // ends the whole import, with earlier rows kept.
                                    foreach (var interval in item.stats)
                                    {
                                        _databaseManagerService.AddInterval(new IntervalEntity { Name = interval.name, Hours = interval.hours, SourceName = item.source_name });
                                    }
                                }
                            }

                            // Objects without appliance intervals contribute only their sources
                            // and intervals.
                            if (source.applianceInterval == null || source.applianceInterval.Length <= 0) continue;

                            foreach (var interval in source.applianceInterval)
                            {
                                // An interval with no values adds no rows at all, not even a zero
                                // average.
                                if (interval.data.values != null && interval.data.values.Count > 0)
                                {
                                    // The check above guarantees count is at least one, so the
                                    // average below can't divide by zero. For example, readings
                                    // 1.0, 2.0 and 3.0 store three instants, three interval rows
                                    // and a day average of 2.0.
                                    var count = interval.data.values.Count;
                                    var value = 0.0;
                                    foreach (var item in interval.data.values)
                                    {
                                        value += item.value;
                                        // Every reading is stored under the first reading's
                                        // appliance_name, so all rows from one interval share that
                                        // sensor id. The value string uses the invariant culture,
                                        // so 1.5 is written as "1.5" on every device, never "1,5".
                                        _databaseManagerService.AddConsumptionInstant(new ConsumptionInstantaneousEntity { SensorId = interval.data.values[0].appliance_name, Date = item.at, Value = item.value.ToString(System.Globalization.CultureInfo.InvariantCulture) });
                                        _databaseManagerService.AddApplianceInterval(new ApplianceIntervalEntity { ApplianceName = interval.data.values[0].appliance_name, IntervalBegin = interval.interval.begin, IntervalEnd = interval.interval.end, Timestamp = item.at, Value = item.value });
                                    }
                                    _databaseManagerService.AddApplianceIntervalDay(new ApplianceIntervalDayEntity { ApplianceName = interval.data.values[0].appliance_name, Value = value / count });
                                }
                            }
                        }
                        // The stamp is set here too, so AreAggregatedDataNotRefreshed turns false
                        // as soon as the sources arrive, even before GetConsumptionData finishes.
                        Settings.DateTimeDownloadAggregated = DateTime.Now;
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Follows the same fetch pattern as GetSavings: a non-success status or an exception
        /// yields an empty AnimationRootObject.
        /// </summary>
        public async Task<AnimationRootObject> GetAnimations()
        {
            try
            {
                var response = await _client.GetAsync(Enviroment.Debug.Endpoints.Animations);

                if (!response.IsSuccessStatusCode) return new AnimationRootObject();
                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                    {
                        var serializer = new JsonSerializer();
                        return serializer.Deserialize<AnimationRootObject>(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new AnimationRootObject();
            }
        }

        /// <summary>
        /// A non-success status or an exception yields an empty FeedbackRootObject, so an empty
        /// result can also mean a failed request.
        /// </summary>
        public async Task<FeedbackRootObject> GetFeedbacks()
        {
            try
            {
                var response = await _client.GetAsync(Enviroment.Debug.Endpoints.Feedbacks);
                if (!response.IsSuccessStatusCode) return new FeedbackRootObject();
                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                    {
                        var serializer = new JsonSerializer();
                        return serializer.Deserialize<FeedbackRootObject>(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new FeedbackRootObject();
            }
        }

        /// <summary>
        /// Serialises the feedback with Json.NET and sends it as StringContent, which without a
        /// media type argument goes out as text/plain in UTF-8. Serialisation runs before the try,
        /// so an exception there reaches the caller. Only send errors are logged and turned into
        /// false. The result is just the status check; the response body is not read.
        /// </summary>
        public async Task<bool> PostFeedbackAsync(Feedback newFeedback)
        {
            var json = JsonConvert.SerializeObject(newFeedback);
            var content = new StringContent(json);
            try
            {
                var response = await _client.PostAsync(Enviroment.Debug.Endpoints.Feedback, content);
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Applies the same one-day rule as AreInstantaneousDataNotRefresh, but to the aggregated
        /// stamp that GetSources and GetConsumptionData write. Its result decides whether
        /// GetConsumptionData reloads sources and intervals.
        /// </summary>
        public static bool AreAggregatedDataNotRefreshed()
        {
            return Settings.DateTimeDownloadAggregated <= DateTime.Now.AddDays(-1);
        }

        /// <summary>
        /// Needs connectivity and a non-empty LoginToken, which means a prior successful Login.
        /// Otherwise it returns without touching the flag or the tables. Sources and intervals must
        /// be in the database before the combo writers run, because each writer reads its source
        /// and interval rows back to decide whether to send any request at all.
        /// </summary>
        public async Task GetConsumptionData()
        {
            if (!Constants.IsInternetConnected) return;
            // cancel if LoginToken is null
            if (string.IsNullOrEmpty(Constants.LoginToken)) return;
            // The consumption screens wait on this flag for "Consumption"/"FinishLoading" true.
            Constants.IsServiceAggregatedRunning = true;
            // Every writer below only appends, so the old rows go first.
            _databaseManagerService.DeleteConsumptionYearEntity();
            _databaseManagerService.DeleteConsumptionMonthEntity();
            _databaseManagerService.DeleteConsumptionWeekEntity();
            // When the stamp is fresh, the sources and intervals from the last download are
            // reused. When it is stale, both tables are emptied first, so a failed GetSources, or
            // a null Debug environment, leaves them empty and every combo writer below finds no
            // match and writes nothing.
            if (AreAggregatedDataNotRefreshed())
            {
                _databaseManagerService.DeleteAllSources();
                _databaseManagerService.DeleteAllIntervals();
                if (Enviroment.Debug != null) await GetSources();
            }
            // The donut writers don't consult the source table, so they still run and write rows
            // when no source was loaded.
            await GetDonutYearAggregated("household_consumption");
            await GetDonutMonthAggregated("household_consumption");
            await GetDonutWeekAggregated("household_consumption");

            // Each household source gets three calls, one per period table. Each call skips its
            // request if the source or the matching interval is missing from the stored rows.
            await GetComboYearAggregated("power_lighting");
            await GetComboMonthAggregated("power_lighting");
            await GetComboWeekAggregated("power_lighting");

            await GetComboYearAggregated("power_common");
            await GetComboMonthAggregated("power_common");
            await GetComboWeekAggregated("power_common");

            await GetComboYearAggregated("power_heating");
            await GetComboMonthAggregated("power_heating");
            await GetComboWeekAggregated("power_heating");

            await GetComboYearAggregated("power_hotwater");
            await GetComboMonthAggregated("power_hotwater");
            await GetComboWeekAggregated("power_hotwater");

            await GetComboYearAggregated("power_slots_livingroom");
            await GetComboMonthAggregated("power_slots_livingroom");
            await GetComboWeekAggregated("power_slots_livingroom");

            await GetComboYearAggregated("power_slots_kitchen");
            await GetComboMonthAggregated("power_slots_kitchen");
            await GetComboWeekAggregated("power_slots_kitchen");

            await GetComboYearAggregated("power_slots_others");
            await GetComboMonthAggregated("power_slots_others");
            await GetComboWeekAggregated("power_slots_others");

            // The building writers receive the data_consommation_voisins_* names directly. These
            // pass through SourceNameToBuildingSourceName unchanged and are compared with the
            // stored source names as they are.
            await GetComboYearBuildingAggregated("data_consommation_voisins_lighting");
            await GetComboMonthBuildingAggregated("data_consommation_voisins_lighting");
            await GetComboWeekBuildingAggregated("data_consommation_voisins_lighting");

            await GetComboYearBuildingAggregated("data_consommation_voisins_common");
            await GetComboMonthBuildingAggregated("data_consommation_voisins_common");
            await GetComboWeekBuildingAggregated("data_consommation_voisins_common");

            await GetComboYearBuildingAggregated("data_consommation_voisins_heating");
            await GetComboMonthBuildingAggregated("data_consommation_voisins_heating");
            await GetComboWeekBuildingAggregated("data_consommation_voisins_heating");

            await GetComboYearBuildingAggregated("data_consommation_voisins_hotwater");
            await GetComboMonthBuildingAggregated("data_consommation_voisins_hotwater");
            await GetComboWeekBuildingAggregated("data_consommation_voisins_hotwater");

            await GetComboYearBuildingAggregated("data_consommation_voisins_slots_livingroom");
            await GetComboMonthBuildingAggregated("data_consommation_voisins_slots_livingroom");
            await GetComboWeekBuildingAggregated("data_consommation_voisins_slots_livingroom");

            await GetComboYearBuildingAggregated("data_consommation_voisins_slots_kitchen");
            await GetComboMonthBuildingAggregated("data_consommation_voisins_slots_kitchen");
            await GetComboWeekBuildingAggregated("data_consommation_voisins_slots_kitchen");

            await GetComboYearBuildingAggregated("data_consommation_voisins_slots_others");
            await GetComboMonthBuildingAggregated("data_consommation_voisins_slots_others");
            await GetComboWeekBuildingAggregated("data_consommation_voisins_slots_others");

            // These steps run even when individual writers failed, because each writer logs its
            // own errors. The stamp and the FinishLoading message therefore mean the pass ended,
            // not that every request succeeded.
            Settings.DateTimeDownloadAggregated = DateTime.Now;
            Constants.IsServiceAggregatedRunning = false;
            MessagingCenter.Send("Consumption", "FinishLoading", true);
        }

        /// <summary>
        /// Get Yearly aggregate for householder
        /// </summary>
        /// <param name="source">Source of householder</param>
        /// <returns></returns>
        public async Task GetDonutYearAggregated(string source)
        {
            // Requests the current year's donut by appending the source, "/yearDonut/" and the
            // four-digit year to the Aggregations endpoint. It adds one year-table row per
            // returned object, with Value and Total both set to the object's value. Name is the
            // source argument when the object has no appliance type; otherwise it is the first
            // appliance type's brand_name mapped back through SourceDisplayNameToName.
            try
            {
                var env = Enviroment.Debug;
                var response =
                    await _client.GetAsync(
                        $"{env.Endpoints.Aggregations}{source}/yearDonut/{DateTime.Now.Year}");
                if (!response.IsSuccessStatusCode) return;
                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                    {
                        var serializer = new JsonSerializer();
                        var result = serializer.Deserialize<GenericObject>(reader);
                        foreach (var item in result.data.objects)
                        {
                            // Only the first appliance type is used. A null appliance_type list
                            // throws here, and the catch ends the method with the rows already
                            // added kept.
                            var applianceType = item.appliance_type.Count == 0 ? null : item.appliance_type[0];
                            _databaseManagerService.AddConsumptionYearEntity(
                                new ConsumptionYearEntity
                                {
                                    Value = item.value,
                                    Total = item.value,
                                    SourceType = item.source_type,
                                    ChartType = item.chart_type,
                                    Name = applianceType == null ? source : SourceDisplayNameToName( applianceType.brand_name),
                                    Energy = applianceType?.energy,
                                    Color = applianceType?.color,
                                    BrandName = applianceType?.brand_name,
                                    BrandLabel = applianceType?.brand_label,
                                    Unit = "kwh"
                                });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Get Monthly aggregate for householder
        /// </summary>
        /// <param name="source">Source of householder</param>
        /// <returns></returns>
        public async Task GetDonutMonthAggregated(string source)
        {
            // Same as the year donut, but for the current month, formatted as four-digit year,
            // underscore and two-digit month, and written to the month table with the same Name
            // rules.
            try
            {
                var env = Enviroment.Debug;
                var response = await _client.GetAsync($"{env.Endpoints.Aggregations}{source}/monthDonut/{DateTime.Now.ToString("yyyy_MM")}");
                if (!response.IsSuccessStatusCode) return;
                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                    {
                        var serializer = new JsonSerializer();
                        var result = serializer.Deserialize<GenericObject>(reader);
                        foreach (var item in result.data.objects)
                        {
                            var applianceType = item.appliance_type.Count == 0 ? null : item.appliance_type[0];
                            _databaseManagerService.AddConsumptionMonthEntity(
                                new ConsumptionMonthEntity
                                {
                                    Value = item.value,
                                    Total = item.value,
                                    SourceType = item.source_type,
                                    ChartType = item.chart_type,
                                    Name = applianceType == null ? source : SourceDisplayNameToName(applianceType.brand_name),
                                    Energy = applianceType?.energy,
                                    Color = applianceType?.color,
                                    BrandName = applianceType?.brand_name,
                                    BrandLabel = applianceType?.brand_label,
                                    Unit = "kwh"
                                });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Get weekly aggregate for householder
        /// </summary>
        /// <param name="source">Source of householder</param>
        /// <returns></returns>
        public async Task GetDonutWeekAggregated(string source)
        {
            // The week is the current culture's week of year, taken from its calendar, week rule
            // and first day of week, so the same day can give different numbers on devices with
            // different cultures. The number is not zero-padded, so week 7 yields "-w7" after the
            // year.
            try
            {
                var env = Enviroment.Debug;
                var response =
                    await _client.GetAsync(
                        $"{env.Endpoints.Aggregations}{source}/weekDonut/{DateTime.Now.Year}-w{System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(DateTime.Now, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)}");
                if (!response.IsSuccessStatusCode) return;
                using (var responseStream = await response.Content.ReadAsStreamAsync())
                {
                    using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                    {
                        var serializer = new JsonSerializer();
                        var result = serializer.Deserialize<GenericObject>(reader);
                        foreach (var item in result.data.objects)
                        {
                            var applianceType = item.appliance_type.Count == 0 ? null : item.appliance_type[0];
                            _databaseManagerService.AddConsumptionWeekEntity(
                                new ConsumptionWeekEntity
                                {
                                    Value = item.value,
                                    Total = item.value,
                                    SourceType = item.source_type,
                                    ChartType = item.chart_type,
                                    Name = applianceType == null ? source : SourceDisplayNameToName(applianceType.brand_name),
                                    Energy = applianceType?.energy,
                                    Color = applianceType?.color,
                                    BrandName = applianceType?.brand_name,
                                    BrandLabel = applianceType?.brand_label,
                                    Unit = "kwh"
                                });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        public async Task GetComboYearAggregated(string source)
        {
            // Sends one request per stored interval for this source, asking for the range from now
            // shifted by that interval's Hours up to today, both as yyyy-MM-dd. For example, Hours
            // = -720 starts the range 30 days before today. Every series point becomes a
            // year-table row. If the source table holds the name twice, the requests and rows are
            // repeated.
            try
            {
                var env = Enviroment.Debug;
                if (_databaseManagerService == null) return;
                List<SourceEntity> sources = _databaseManagerService.GetSources();
                foreach (var item in sources)
                {
                    // Sources named "caldabex" are never queried. Only the one source equal to the
                    // parameter is processed, and only its monthly interval, the one whose rows the
                    // year chart reads (the month writers take the weekly one, the week writers the
                    // daily one).
                    if (item.Name == "caldabex") continue;
                    if (item.Name != source) continue;
                    foreach (var interval in _databaseManagerService.GetIntervalBySource(item.Name).Where(i => i.Name == "month"))
                    {
                        var response =
                           await _client.GetAsync(
                               $"{env.Endpoints.Aggregations}&aggregation_source={source}&aggregation_slot={interval.Name}&aggregation_begin={DateTime.Now.AddHours(interval.Hours):yyyy-MM-dd}&aggregation_end={DateTime.Now:yyyy-MM-dd}");
                        // A failed request moves on to the next interval instead of ending the
                        // method.
                        if (!response.IsSuccessStatusCode) continue;
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                            {
                                var serializer = new JsonSerializer();
                                var result = serializer.Deserialize<GenericObject>(reader);
                                foreach (var period in result.data.objects)
                                {
                                    foreach (var data in period.data.series)
                                    {
                                        // Name prefers the point's label, then the appliance
                                        // type's brand_name mapped through
                                        // SourceDisplayNameToName, then the object's source_name.
                                        // BrandName keeps the raw category string that Date is
                                        // parsed from. DateTime.Parse uses the current culture,
                                        // and a category it can't read throws, ending the method
                                        // through the catch with earlier rows kept.
                                        var applianceType = period.appliance_type.Count == 0 ? null : period.appliance_type[0];
                                        _databaseManagerService.AddConsumptionYearEntity(
                                            new ConsumptionYearEntity
                                            {
                                                Value = data.value,
                                                Date = DateTime.Parse(data.category),
                                                SourceType = period.source_type,
                                                ChartType = period.chart_type,
                                                Name = data.label == null ? (applianceType == null ? period.source_name : SourceDisplayNameToName(applianceType.brand_name)) : data.label,
                                                Energy = data.appliance_category,
                                                Color = period.color_map?.solid_color,
                                                BrandName = data.category,
                                                BrandLabel = applianceType?.brand_label,
                                                Unit = "kwh"
                                            });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        public async Task GetComboMonthAggregated(string source)
        {
            // Same flow as GetComboYearAggregated, but it selects the stored "week" interval and
            // writes month-table rows. The Name and Date rules are the same.
            try
            {
                var env = Enviroment.Debug;
                if (_databaseManagerService == null) return;
                List<SourceEntity> sources = _databaseManagerService.GetSources();
                foreach (var item in sources)
                {
                    if (item.Name == "caldabex") continue;
                    if (item.Name != source) continue;
                    foreach (var interval in _databaseManagerService.GetIntervalBySource(item.Name).Where(i => i.Name == "week"))
                    {
                        var response =
                            await _client.GetAsync(
                                $"{env.Endpoints.Aggregations}&aggregation_source={source}&aggregation_slot={interval.Name}&aggregation_begin={DateTime.Now.AddHours(interval.Hours):yyyy-MM-dd}&aggregation_end={DateTime.Now:yyyy-MM-dd}");
                        if (!response.IsSuccessStatusCode) continue;
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                            {
                                var serializer = new JsonSerializer();
                                var result = serializer.Deserialize<GenericObject>(reader);
                                foreach (var period in result.data.objects)
                                {
                                    foreach (var data in period.data.series)
                                    {
                                        var applianceType = period.appliance_type.Count == 0 ? null : period.appliance_type[0];
                                        _databaseManagerService.AddConsumptionMonthEntity(
                                            new ConsumptionMonthEntity
                                            {
                                                Value = data.value,
                                                Date = DateTime.Parse(data.category),
                                                SourceType = period.source_type,
                                                ChartType = period.chart_type,
                                                Name = data.label == null ? (applianceType == null ? period.source_name : SourceDisplayNameToName(applianceType.brand_name)) : data.label,
                                                Energy = data.appliance_category,
                                                Color = period.color_map?.solid_color,
                                                BrandName = data.category,
                                                BrandLabel = applianceType?.brand_label,
                                                Unit = "kwh"
                                            });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        public async Task GetComboWeekAggregated(string source)
        {
            // Same flow again, with the stored "day" interval, writing week-table rows.
            try
            {
                var env = Enviroment.Debug;
                if (_databaseManagerService == null) return;
                List<SourceEntity> sources = _databaseManagerService.GetSources();
                foreach (var item in sources)
                {
                    if (item.Name == "caldabex") continue;
                    if (item.Name != source) continue;
                    foreach (var interval in _databaseManagerService.GetIntervalBySource(item.Name).Where(i => i.Name == "day"))
                    {
                        var response =
                            await _client.GetAsync(
                                $"{env.Endpoints.Aggregations}&aggregation_source={source}&aggregation_slot={interval.Name}&aggregation_begin={DateTime.Now.AddHours(interval.Hours):yyyy-MM-dd}&aggregation_end={DateTime.Now:yyyy-MM-dd}");
                        if (!response.IsSuccessStatusCode) continue;
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                            {
                                var serializer = new JsonSerializer();
                                var result = serializer.Deserialize<GenericObject>(reader);
                                foreach (var period in result.data.objects)
                                {
                                    foreach (var data in period.data.series)
                                    {
                                        var applianceType = period.appliance_type.Count == 0 ? null : period.appliance_type[0];
                                        _databaseManagerService.AddConsumptionWeekEntity(
                                            new ConsumptionWeekEntity
                                            {
                                                Value = data.value,
                                                Date = DateTime.Parse(data.category),
                                                SourceType = period.source_type,
                                                ChartType = period.chart_type,
                                                Name = data.label == null ? (applianceType == null ? period.source_name : SourceDisplayNameToName(applianceType.brand_name)) : data.label,
                                                Energy = data.appliance_category,
                                                Color = period.color_map?.solid_color,
                                                BrandName = data.category,
                                                BrandLabel = applianceType?.brand_label,
                                                Unit = "kwh"
                                            });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Get yearly aggregate based on source, builing
        /// </summary>
        /// <param name="source">Name of data source</param>
        /// <returns></returns>
        public async Task GetComboYearBuildingAggregated(string source)
        {
            // Looks up the stored source under SourceNameToBuildingSourceName(source), which
            // returns the data_consommation_voisins_* names that GetConsumptionData passes
            // unchanged. It then requests with source itself and uses the "month" interval. The
            // rows differ from the household writers in one field: Energy takes the category
            // string instead of the appliance category.
            try
            {
                var env = Enviroment.Debug;
                if (_databaseManagerService == null) return;
                List<SourceEntity> sources = _databaseManagerService.GetSources();
                foreach (var item in sources)
                {
                    if (item.Name == "caldabex") continue;
                    // Sources whose name doesn't equal the mapped building name are skipped, so at
                    // most the matching rows trigger requests.
                    if (item.Name != SourceNameToBuildingSourceName(source)) continue;
                    foreach (var interval in _databaseManagerService.GetIntervalBySource(item.Name).Where(i => i.Name == "month"))
                    {
                        var response =
                            await _client.GetAsync(
                                $"{env.Endpoints.Aggregations}&aggregation_source={source}&aggregation_slot={interval.Name}&aggregation_begin={DateTime.Now.AddHours(interval.Hours):yyyy-MM-dd}&aggregation_end={DateTime.Now:yyyy-MM-dd}");
                        if (!response.IsSuccessStatusCode) continue;
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                            {
                                var serializer = new JsonSerializer();
                                var result = serializer.Deserialize<GenericObject>(reader);
                                foreach (var period in result.data.objects)
                                {
                                    foreach (var data in period.data.series)
                                    {
                                        var applianceType = period.appliance_type.Count == 0 ? null : period.appliance_type[0];
                                        _databaseManagerService.AddConsumptionYearEntity(
                                            new ConsumptionYearEntity
                                            {
                                                Value = data.value,
                                                Date = DateTime.Parse(data.category),
                                                SourceType = period.source_type,
                                                ChartType = period.chart_type,
                                                Name = data.label == null ? (applianceType == null ? period.source_name : SourceDisplayNameToName(applianceType.brand_name)) : data.label,
                                                Energy = data.category,
                                                Color = period.color_map?.solid_color,
                                                BrandName = data.category,
                                                BrandLabel = applianceType?.brand_label,
                                                Unit = "kwh"
                                            });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Get montly aggregate based on source, builing
        /// </summary>
        /// <param name="source">Name of data source</param>
        /// <returns></returns>
        public async Task GetComboMonthBuildingAggregated(string source)
        {
            // Same as the yearly building writer, but it selects the stored "week" interval and
            // writes month-table rows, with Energy again holding the category string.
            try
            {
                var env = Enviroment.Debug;
                if (_databaseManagerService == null) return;
                List<SourceEntity> sources = _databaseManagerService.GetSources();
                foreach (var item in sources)
                {
                    if (item.Name == "caldabex") continue;
                    if (item.Name != SourceNameToBuildingSourceName(source)) continue;
                    foreach (var interval in _databaseManagerService.GetIntervalBySource(item.Name).Where(i => i.Name == "week"))
                    {
                        var response =
                            await _client.GetAsync(
                                $"{env.Endpoints.Aggregations}&aggregation_source={source}&aggregation_slot={interval.Name}&aggregation_begin={DateTime.Now.AddHours(interval.Hours):yyyy-MM-dd}&aggregation_end={DateTime.Now:yyyy-MM-dd}");
                        if (!response.IsSuccessStatusCode) continue;
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                            {
                                var serializer = new JsonSerializer();
                                var result = serializer.Deserialize<GenericObject>(reader);
                                foreach (var period in result.data.objects)
                                {
                                    foreach (var data in period.data.series)
                                    {
                                        var applianceType = period.appliance_type.Count == 0 ? null : period.appliance_type[0];
                                        _databaseManagerService.AddConsumptionMonthEntity(
                                            new ConsumptionMonthEntity
                                            {
                                                Value = data.value,
                                                Date = DateTime.Parse(data.category),
                                                SourceType = period.source_type,
                                                ChartType = period.chart_type,
                                                Name = data.label == null ? (applianceType == null ? period.source_name : SourceDisplayNameToName(applianceType.brand_name)) : data.label,
                                                Energy = data.category,
                                                Color = period.color_map?.solid_color,
                                                BrandName = data.category,
                                                BrandLabel = applianceType?.brand_label,
                                                Unit = "kwh"
                                            });

                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Get weekly aggregate based on sources, buildings
        /// </summary>
        /// <param name="source">Name of data source</param>
        /// <returns></returns>
        public async Task GetComboWeekBuildingAggregated(string source)
        {
            // Same building flow, with the stored "day" interval, writing week-table rows.
            try
            {
                var env = Enviroment.Debug;
                if (_databaseManagerService == null) return;
                List<SourceEntity> sources = _databaseManagerService.GetSources();
                foreach (var item in sources)
                {
                    if (item.Name == "caldabex") continue;
                    if (item.Name != SourceNameToBuildingSourceName(source)) continue;
                    foreach (var interval in _databaseManagerService.GetIntervalBySource(item.Name).Where(i => i.Name == "day"))
                    {
                        var response =
                            await _client.GetAsync(
                                $"{env.Endpoints.Aggregations}&aggregation_source={source}&aggregation_slot={interval.Name}&aggregation_begin={DateTime.Now.AddHours(interval.Hours):yyyy-MM-dd}&aggregation_end={DateTime.Now:yyyy-MM-dd}");
                        if (!response.IsSuccessStatusCode) continue;
                        using (var responseStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var reader = new JsonTextReader(new System.IO.StreamReader(responseStream)))
                            {
                                var serializer = new JsonSerializer();
                                var result = serializer.Deserialize<GenericObject>(reader);
                                foreach (var period in result.data.objects)
                                {
                                    foreach (var data in period.data.series)
                                    {
                                        var applianceType = period.appliance_type.Count == 0 ? null : period.appliance_type[0];
                                        _databaseManagerService.AddConsumptionWeekEntity(
                                            new ConsumptionWeekEntity
                                            {
                                                Value = data.value,
                                                Date = DateTime.Parse(data.category),
                                                SourceType = period.source_type,
                                                ChartType = period.chart_type,
                                                Name = data.label == null ? (applianceType == null ? period.source_name : SourceDisplayNameToName(applianceType.brand_name)) : data.label,
                                                Energy = data.category,
                                                Color = period.color_map?.solid_color,
                                                BrandName = data.category,
                                                BrandLabel = applianceType?.brand_label,
                                                Unit = "kwh"
                                            });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Get yearly aggregate for householder
        /// </summary>
        /// <returns></returns>
        public List<ConsumptionYearEntity> GetSavedDonutYearAggregate()
        {
            // Keeps only rows whose SourceType is "condo" and ChartType is "Donut", both values
            // copied from the server response. The match is exact and case-sensitive, so rows of
            // other types written by the same refresh are left out.
            try
            {
                return _databaseManagerService.GetConsumptionYearEntities().Where(i => i.SourceType == "condo" && i.ChartType == "Donut").ToList();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new List<ConsumptionYearEntity>();
            }
        }

        /// <summary>
        /// Get monthly aggregate for householder
        /// </summary>
        /// <returns></returns>
        public List<ConsumptionMonthEntity> GetSavedDonutMonthAggregate()
        {
            // Same condo/Donut filter over the month table. A failure is logged and returns an
            // empty list.
            try
            {
                return _databaseManagerService.GetConsumptionMonthEntity().Where(i => i.SourceType == "condo" && i.ChartType == "Donut").ToList();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new List<ConsumptionMonthEntity>();
            }
        }

        /// <summary>
        /// Get weekly aggregate for householder
        /// </summary>
        /// <returns></returns>
        public List<ConsumptionWeekEntity> GetSavedDonutWeekAggregate()
        {
            // Same condo/Donut filter over the week table. A failure is logged and returns an
            // empty list.
            try
            {
                return _databaseManagerService.GetConsumptionWeekEntity().Where(i => i.SourceType == "condo" && i.ChartType == "Donut").ToList();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new List<ConsumptionWeekEntity>();
            }
        }

        /// <summary>
        /// Get yearly aggregate for householder
        /// </summary>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public List<ConsumptionYearEntity> GetSavedComboYearAggregate(string sourceType)
        {
            // With "Tout", the entry that GetSourcesToDisplay puts first, every condo Combo row in
            // the year table is returned. Any other value must equal a row's Name exactly, which
            // the writers took from the point's label, the mapped brand_name or the source_name.
            try
            {
                var entities = _databaseManagerService.GetConsumptionYearEntities();
                return sourceType == "Tout" ? entities.Where(i => i.SourceType == "condo" && i.ChartType == "Combo").ToList() : entities.Where(i => i.SourceType == "condo" && i.ChartType == "Combo" && i.Name == sourceType).ToList();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return new List<ConsumptionYearEntity>();
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using Telnorex.Commons;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Telnorex.DataAccess.Databases.Entities;
using Newtonsoft.Json.Serialization;
using System.Threading.Tasks;
using Telnorex.DataAccess.Databases;
using Plugin.Settings;
using Telnorex.DataAccess.Helpers;
using System.Net.Http;
using System.Net.Http.Headers;


namespace Telnorex.Services
{
    public partial class SolsatraService
    {
        /// <summary>
        /// Stores only the first reading returned for each consumption type. One local row is added
        /// per type that has results, and types with no results are skipped.
        /// </summary>
        private async Task GetConsumptionInstants()
        {
            // A single try wraps the whole loop. If any type fails, for example because its
            // timestamp cannot be parsed, the remaining types in this call are skipped, and rows
            // already added stay stored.
            try
            {
                foreach (var item in Constants.ConsumptionInstantaneousTypes)
                {
                    var root = await GetInstantByType(item);

                    // An empty or missing result list is not an error. That type simply gets no
                    // row.
                    if (root?.Instantaneous?.Results?.Count > 0)
                    {
                        // Only index 0 is read, so any later results in the same response are
                        // ignored.
                        var result = root.Instantaneous.Results[0];

                        _databaseManagerService.AddConsumptionInstant(new ConsumptionInstantaneousEntity
                        {
                            SensorId = result.SensorId,
                            Date = DateTime.Parse(result.TimeStamp),
                            Value = result.Value,
                            Unit = result.Unit,
                            Room = result.Room
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Same rules as the consumption loop, applied to the bonus types and bonus table.
        /// </summary>
        private async Task GetBonusInstants()
        {
            try
            {
                foreach (var item in Constants.BonusInstantaneousTypes)
                {
                    var root = await GetInstantByType(item);

                    if (root.Instantaneous?.Results?.Count > 0)
                    {
                        var result = root.Instantaneous.Results[0];

                        _databaseManagerService.AddBonusInstant(new BonusInstantaneousEntity
                        {
                            SensorId = result.SensorId,
                            Date = DateTime.Parse(result.TimeStamp),
                            Value = result.Value,
                            Unit = result.Unit,
                            Room = result.Room
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Same rules as the consumption loop, applied to the carbon footprint types and table.
        /// </summary>
        private async Task GetCarbonFootprintInstants()
        {
            try
            {
                foreach (var item in Constants.CarbonFootprintInstantaneousTypes)
                {
                    var root = await GetInstantByType(item);

                    if (root.Instantaneous?.Results?.Count > 0)
                    {
                        var result = root.Instantaneous.Results[0];

                        _databaseManagerService.AddCarbonFootprintInstant(new CarbonFootprintInstantaneousEntity
                        {
                            SensorId = result.SensorId,
                            Date = DateTime.Parse(result.TimeStamp),
                            Value = result.Value,
                            Unit = result.Unit,
                            Room = result.Room
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Same rules as the consumption loop, applied to the building types and table.
        /// </summary>
        private async Task GetBuildingInstants()
        {
            try
            {
                foreach (var item in Constants.BuildingInstantaneousTypes)
                {
                    var root = await GetInstantByType(item);

                    if (root.Instantaneous?.Results?.Count > 0)
                    {
                        var result = root.Instantaneous.Results[0];

                        _databaseManagerService.AddBuildingInstant(new BuildingInstantaneousEntity
                        {
                            SensorId = result.SensorId,
                            Date = DateTime.Parse(result.TimeStamp),
                            Value = result.Value,
                            Unit = result.Unit,
                            Room = result.Room
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Same rules as the consumption loop, applied to the housing types and table.
        /// </summary>
        private async Task GetHousingInstants()
        {
            try
            {
                foreach (var item in Constants.HousingInstantaneousTypes)
                {
                    var root = await GetInstantByType(item);

                    if (root.Instantaneous?.Results?.Count > 0)
                    {
                        var result = root.Instantaneous.Results[0];

                        _databaseManagerService.AddHousingInstant(new HousingInstantaneousEntity
                        {
                            SensorId = result.SensorId,
                            Date = DateTime.Parse(result.TimeStamp),
                            Value = result.Value,
                            Unit = result.Unit,
                            Room = result.Room
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Replaces nothing by itself. It fetches the server's source names and hands them to the
        /// database layer in a single call, and it never throws: all failures go to the log.
        /// </summary>
        public async Task GetSources()
        {
            try
            {
                // The connection check must run first, because the token test below depends on
                // whatever state it leaves.
                await CheckConnection();

                // Without a login token no request is sent and nothing is stored.
                if (Constants.LoginToken != null)
                {
                    var url = $@"{SolsatraServerUri}api/v1/admin/data/sources";
                    var response = await _client.GetAsync(url);
                    // A non-success status throws here and lands in the outer catch, so nothing is
                    // stored.
                    response.EnsureSuccessStatusCode();

                    try
                    {

                        // Deserializing straight from the stream avoids holding the whole response
                        // body as one string.
                        using (var resStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var streamReader = new StreamReader(resStream))
                            {
                                using (var jsonTextReader = new JsonTextReader(streamReader))
                                {
                                    var deserializedRoot =
                                        _serializer.Deserialize<SourceAggregated>(jsonTextReader);

                                    var list = new List<SourceEntity>();
                                    // If Sources is missing, this throws into the inner catch and
                                    // AddSources is never called.
                                    foreach (var item in deserializedRoot.Sources)
                                    {
                                        // The placeholder name "none" is never saved as a source.
                                        if (item == "none")
                                            continue;

                                        list.Add(new SourceEntity { Name = item });
                                    }

                                    // The list is built completely before this call. An exception
                                    // during the loop therefore stores no sources at all, never a
                                    // partial list.
                                    _databaseManagerService.AddSources(list);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Returns the deserialized animations, or null when there is no token, the request fails
        /// or the body cannot be read. Callers cannot tell these cases apart and must handle null.
        /// </summary>
        public async Task<AnimationRootObject> GetAnimations()
        {
            try
            {
                await CheckConnection();

                if (Constants.LoginToken != null)
                {
                    var url = $@"{SolsatraServerUri}api/v1/admin/animations";
                    var response = await _client.GetAsync(url);
                    response.EnsureSuccessStatusCode();

                    try
                    {

                        using (var resStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var streamReader = new StreamReader(resStream))
                            {
                                using (var jsonTextReader = new JsonTextReader(streamReader))
                                {
                                    // Returning inside the using blocks still disposes the reader,
                                    // stream reader and stream after deserialization finishes.
                                    return _serializer.Deserialize<AnimationRootObject>(jsonTextReader);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                        return null;
                    }
                }

                // This is reached only when there is no login token.
                return null;
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns the deserialized feedbacks, or null for a missing token, an HTTP failure or a
        /// read failure. It never throws to the caller.
        /// </summary>
        public async Task<FeedbackRootObject> GetFeedbacks()
        {
            try
            {
                await CheckConnection();

                if (Constants.LoginToken != null)
                {
                    var url = $@"{SolsatraServerUri}api/v1/admin/feedbacks";
                    var response = await _client.GetAsync(url);
                    response.EnsureSuccessStatusCode();

                    try
                    {

                        using (var resStream = await response.Content.ReadAsStreamAsync())
                        {
                            using (var streamReader = new StreamReader(resStream))
                            {
                                using (var jsonTextReader = new JsonTextReader(streamReader))
                                {
                                    return _serializer.Deserialize<FeedbackRootObject>(jsonTextReader);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                        return null;
                    }
                }

                // This is reached only when there is no login token.
                return null;
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                return null;
            }
        }
    }
}

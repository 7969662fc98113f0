/*
 * Fetches the latest instantaneous readings for five categories (consumption, bonus, carbon
 * footprint, building, housing) and stores them locally. Each method walks its own list of type
 * identifiers from Constants and awaits GetInstantByType for each one in turn. When a response has
 * results, it keeps only the first one. It copies that result field by field into an entity for
 * its category and passes it to the matching Add method of _databaseManagerService. Exceptions are
 * logged and swallowed, so callers never see a failure from these methods.
 */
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
using System.Net.Http;
using System.Net.Http.Headers;


namespace Telnorex.Services
{
    public partial class SolsatraService
    {
        /// <summary>
        /// Types are fetched one after another, not at the same time. Because the try wraps the
        /// whole loop, an exception for one type skips every later type in the list, while rows
        /// already added stay stored.
        /// </summary>
        public async Task GetConsumptionInstants()
        {
            try
            {
                foreach (var item in Constants.ConsumptionInstantaneousTypes)
                {
                    var root = await GetInstantByType(item);

                    // The null-conditional chain yields null when root, Instantaneous or Results
                    // is null, and null > 0 is false, so missing or empty responses are skipped
                    // without error.
                    if (root?.Instantaneous?.Results?.Count > 0)
                    {
                        // Only the first entry is stored; any further results returned for the
                        // same type are ignored.
                        var result = root.Instantaneous.Results[0];

                        // DateTime.Parse reads TimeStamp using the current culture. A null or
                        // unparsable timestamp throws, which ends the loop through the catch
                        // below.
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
                // The logged exception text, stack trace included, is the only record of the
                // failure; the returned task still completes normally.
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Same pattern as the consumption method, over Constants.BonusInstantaneousTypes,
        /// producing BonusInstantaneousEntity rows.
        /// </summary>
        public async Task GetBonusInstants()
        {
            try
            {
                foreach (var item in Constants.BonusInstantaneousTypes)
                {
                    var root = await GetInstantByType(item);

                    if (root?.Instantaneous?.Results?.Count > 0)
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
        /// Same pattern again, over Constants.CarbonFootprintInstantaneousTypes, stored through
        /// AddCarbonFootprintInstant.
        /// </summary>
        public async Task GetCarbonFootprintInstants()
        {
            try
            {
                foreach (var item in Constants.CarbonFootprintInstantaneousTypes)
                {
                    var root = await GetInstantByType(item);

                    if (root?.Instantaneous?.Results?.Count > 0)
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
        /// Same pattern for building readings. A failure here does not affect the other categories,
        /// since each method has its own try.
        /// </summary>
        public async Task GetBuildingInstants()
        {
            try
            {
                foreach (var item in Constants.BuildingInstantaneousTypes)
                {
                    var root = await GetInstantByType(item);

                    if (root?.Instantaneous?.Results?.Count > 0)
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
        /// Same pattern for housing readings, over Constants.HousingInstantaneousTypes and stored
        /// as HousingInstantaneousEntity rows.
        /// </summary>
        public async Task GetHousingInstants()
        {
            try
            {
                foreach (var item in Constants.HousingInstantaneousTypes)
                {
                    var root = await GetInstantByType(item);

                    if (root?.Instantaneous?.Results?.Count > 0)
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
                // As in the other methods, the error is only logged, and housing types after the
                // failing one are not fetched.
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }
    }
}

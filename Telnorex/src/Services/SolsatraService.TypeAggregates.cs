/*
 * Fetches aggregated consumption for a named source from the server's condo-type endpoint at three
 * granularities and stores each returned point as a local entity. Each method runs the same
 * sequence: check the connection, stop if there is no login token, build a time window in the
 * shared fields _now, _startTime and _stopTime, then request that window and stream-deserialize
 * the JSON. Month steps over one year are stored as year entities, week steps over 34 days as
 * month entities, and day steps over 14 days as week entities. Each stored row carries the source
 * name, the point's time and value, fixed building and Combo labels, and the response-level total.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using Telnorex.Commons;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models.Aggregated;

using Newtonsoft.Json;

using Plugin.Settings;
using Plugin.Settings.Abstractions;

using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Telnorex.Services
{
    using System.IO;
    using System.Net.Http;

    public partial class SolsatraService
    {
        /// <summary>
        /// Requests month-step points for the past year and saves each one with
        /// AddConsumptionYearEntity.
        /// </summary>
        private async Task GetAndUpdateMonthAggregatedDataAsync(string source)
        {
            await CheckConnection();

            // A null token ends the call quietly, with no request and no stored rows.
            if (Constants.LoginToken == null)
                return;

            this._now = DateTime.Now;
            this._startTime = DateTime.Now;
            this._stopTime = DateTime.Now;

            // The window runs from midnight of the same calendar day one year back up to the
            // current moment. At 10:30 today, start is 00:00:00 one year ago and stop is today at
            // 10:30.
            this._now = this._now.AddYears(-1);

            this._startTime = new DateTime(this._now.Year, this._now.Month, this._now.Day, 00, 00, 00);

            // Both bounds are written as "yyyy-MM-dd HH:mm:ss" and appended to the query string as
            // they are.
            var completeListUriMonth = SolsatraServerUri + "api/v1/data/aggregated/condo/type/" + source
                                + "?step=month&start=" + this._startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + this._stopTime.ToString("yyyy-MM-dd HH:mm:ss");

            var response = await _client.GetAsync(completeListUriMonth);
            // This sits outside the try, so a non-success status throws to the caller instead of
            // being logged here.
            response.EnsureSuccessStatusCode();

            try
            {
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var reader = new StreamReader(stream))
                using (var jreader = new JsonTextReader(reader))
                {
                    var result = this._serializer.Deserialize<AggregatedRootObject>(jreader);

                    // If Results is null, the comparison is false and nothing is stored. Zero
                    // points are skipped the same way.
                    if (result.Aggregated.Results?.Count() > 0)
                    {
                        foreach (var item in result.Aggregated.Results)
                        {
                           // The response's overall Total is copied onto every row. DateTime.Parse
                           // reads the timestamp using the current culture.
                           this._databaseManagerService.AddConsumptionYearEntity(new ConsumptionYearEntity
                            {
                                Name = source,
                                Date = DateTime.Parse(item.Timestamp),
                                Value = item.Value,
                                SourceType = "building",
                                ChartType = "Combo",
                                Total = result.Aggregated.Total
                            });
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures while reading, parsing or saving are logged and not rethrown. Rows
                // saved before the failure stay stored.
                DependencyService.Get<ILogService>().WriteLog(exception.ToString());
            }
        }

        /// <summary>
        /// Requests week-step points and saves each one with AddConsumptionMonthEntity.
        /// </summary>
        private async Task GetAndUpdateWeekAggregatedDataAsync(string source)
        {
            await CheckConnection();

            if (Constants.LoginToken == null)
                return;

            this._now = DateTime.Now;
            this._startTime = DateTime.Now;
            this._stopTime = DateTime.Now;

            // Looks back 34 days, truncated to midnight, so the range holds about five weekly
            // steps up to now.
            this._now = this._now.AddDays(-34);

            this._startTime = new DateTime(this._now.Year, this._now.Month, this._now.Day, 00, 00, 00);

            var completeListUriWeek = SolsatraServerUri + "api/v1/data/aggregated/condo/type/" + source
                                + "?step=week&start=" + this._startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + this._stopTime.ToString("yyyy-MM-dd HH:mm:ss");

            var response = await _client.GetAsync(completeListUriWeek);
            response.EnsureSuccessStatusCode();

            try
            {
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var reader = new StreamReader(stream))
                using (var jreader = new JsonTextReader(reader))
                {
                    var result = this._serializer.Deserialize<AggregatedRootObject>(jreader);

                    if (result.Aggregated.Results?.Count() > 0)
                    {
                        foreach (var item in result.Aggregated.Results)
                        {
                            // Each weekly point becomes a ConsumptionMonthEntity with the same
                            // fixed labels and shared total.
                            this._databaseManagerService.AddConsumptionMonthEntity(new ConsumptionMonthEntity
                            {
                                Name = source,
                                Date = DateTime.Parse(item.Timestamp),
                                Value = item.Value,
                                SourceType = "building",
                                ChartType = "Combo",
                                Total = result.Aggregated.Total
                            });
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                DependencyService.Get<ILogService>().WriteLog(exception.ToString());
            }
        }

        /// <summary>
        /// Requests day-step points and saves each one with AddConsumptionWeekEntity.
        /// </summary>
        private async Task GetAndUpdateDayAggregatedDataAsync(string source)
        {
            await CheckConnection();

            if (Constants.LoginToken == null)
                return;

            this._now = DateTime.Now;
            this._startTime = DateTime.Now;
            this._stopTime = DateTime.Now;

            // Looks back 14 days to midnight. At 10:30 today this gives 14 full days plus today's
            // part-day up to 10:30.
            this._now = this._now.AddDays(-14);

            this._startTime = new DateTime(this._now.Year, this._now.Month, this._now.Day, 00, 00, 00);

            var completeListUriDay = SolsatraServerUri + "api/v1/data/aggregated/condo/type/" + source
                                + "?step=day&start=" + this._startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + this._stopTime.ToString("yyyy-MM-dd HH:mm:ss");

            var response = await _client.GetAsync(completeListUriDay);
            response.EnsureSuccessStatusCode();

            try
            {
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var reader = new StreamReader(stream))
                using (var jreader = new JsonTextReader(reader))
                {
                    var result = this._serializer.Deserialize<AggregatedRootObject>(jreader);

                    if (result.Aggregated.Results?.Count() > 0)
                    {
                        foreach (var item in result.Aggregated.Results)
                        {
                            // Each daily point becomes a ConsumptionWeekEntity, following the same
                            // pattern as the other two methods.
                            this._databaseManagerService.AddConsumptionWeekEntity(new ConsumptionWeekEntity
                            {
                                Name = source,
                                Date = DateTime.Parse(item.Timestamp),
                                Value = item.Value,
                                SourceType = "building",
                                ChartType = "Combo",
                                Total = result.Aggregated.Total
                            });
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // As in the other methods, the error is only written to the log service and the
                // method then returns normally.
                DependencyService.Get<ILogService>().WriteLog(exception.ToString());
            }
        }
    }
}

/*
 * Pulls aggregated consumption figures for a named source from the Solsatra server over several
 * time windows and stores each returned point in the local database through
 * _databaseManagerService. Every public method follows the same path: CheckConnection, stop
 * silently when Constants.LoginToken is null, compute a start time, build a GET query with step,
 * start and stop, stream-deserialize the body into an AggregatedRootObject, then add one month,
 * week or year entity per result. The methods share the fields _now, _startTime and _stopTime, and
 * each call overwrites all three before using them. Errors are written to the ILogService rather
 * than returned, though in some methods the HTTP request sits outside the try block.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using Xamarin.Forms;

using Connectivity.Plugin;
using System.Net.NetworkInformation;
using System.IO.Compression;
using Telnorex.Commons;
using Telnorex.Commons.Helpers;
using Telnorex.DataAccess.Databases;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models;
using Telnorex.Models.Aggregated;

namespace Telnorex.Services
{
	public partial class SolsatraService
	{
		/// <summary>
		/// Requests monthly steps for a condo source from one year ago up to now and stores them as
		/// month entities with chart type Combo. The request, the status check and the parsing all
		/// sit inside the try, so a network failure or non-success status is logged and the method
		/// completes normally.
		/// </summary>
		public async Task GetMonthDataAsync(string source)
		{
			await CheckConnection();
			// CheckConnection runs first, and a null token ends the call with no request and no
			// database change; the caller sees an ordinary completed task either way.
			if(Constants.LoginToken == null)
				return;

			// All three fields start at the current local time; _stopTime keeps that value as the
			// stop bound, while _now is shifted below to derive the start.
			_now = DateTime.Now;
			_startTime = DateTime.Now;
			_stopTime = DateTime.Now;


			_now = _now.AddYears(-1);
			// Truncating to midnight makes the window start at 00:00:00 of the same calendar day
			// one year back: called on the 15th at 10:30, the start is the 15th of that month a
			// year earlier at 00:00:00. AddYears turns 29 February into 28 February.
			_startTime = new DateTime(_now.Year, _now.Month, _now.Day, 0, 0, 0);
			// Both bounds use the format yyyy-MM-dd HH:mm:ss, with a space between date and time,
			// and source is concatenated into the path as given.
			var uri = SolsatraServerUri + "api/v1/data/aggregated/condo/source/" + source + "?step=month&start=" + _startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + _stopTime.ToString("yyyy-MM-dd HH:mm:ss");
			try
			{
				var response = await _client.GetAsync(uri);
				response.EnsureSuccessStatusCode();

				using (var stream = await response.Content.ReadAsStreamAsync())
				using (var reader = new StreamReader(stream))
				using (var jsonReader = new JsonTextReader(reader))
				{
					// The serializer reads straight from the response stream without first loading
					// the whole body into a string. If the body yields null or has no Aggregated
					// object, the next line throws and the catch logs it.
					var aggregatedRootObject = _serializer.Deserialize<AggregatedRootObject>(jsonReader);
					// A null or empty Results list adds nothing; the method then ends without
					// error.
					if (aggregatedRootObject.Aggregated.Results != null && aggregatedRootObject.Aggregated.Results.Count() > 0)
					{
						// Each result becomes one entity, and Total is the response-wide total
						// copied onto every row, not a per-point value. DateTime.Parse uses the
						// current culture, and a timestamp it cannot read throws mid-loop, leaving
						// rows added before it in the database.
						foreach (var result in aggregatedRootObject.Aggregated.Results)
						{
							//add data to local database
							_databaseManagerService.AddConsumptionMonthEntity(
								new ConsumptionMonthEntity
								{
									Name = source,
									Date = DateTime.Parse(result.Timestamp),
									Value = result.Value,
									SourceType = "condo",
									ChartType = "Combo",
									Total = aggregatedRootObject.Aggregated.Total,
								});
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Every exception is reduced to a log line, so the awaiting caller cannot tell a
				// failure from an empty result.
				DependencyService.Get<ILogService>().WriteLog(ex.ToString());
			}
		}

		/// <summary>
		/// Requests weekly steps for a condo source, from midnight of the date StartOfWeek returns
		/// for Monday up to now, and stores them as week entities with chart type Donut.
		/// </summary>
		public async Task GetCurrentWeekDataAsync(string source)
		{
			await CheckConnection();
			if (Constants.LoginToken == null)
				return;

			_now = DateTime.Now;
			_startTime = DateTime.Now;
			_stopTime = DateTime.Now;

			_now = _now.StartOfWeek(DayOfWeek.Monday);
			_startTime = new DateTime(_now.Year, _now.Month, _now.Day, 0, 0, 0);
			var uri = SolsatraServerUri + "api/v1/data/aggregated/condo/source/" + source + "?step=week&start=" + _startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + _stopTime.ToString("yyyy-MM-dd HH:mm:ss");
			// The GET and EnsureSuccessStatusCode run before the try, so a network error or
			// non-success status reaches the caller as an exception instead of being logged; only
			// parsing and storage failures are caught.
			var response = await _client.GetAsync(uri);
			response.EnsureSuccessStatusCode();
			try
			{
				using (var stream = await response.Content.ReadAsStreamAsync())
				using (var reader = new StreamReader(stream))
				using (var jsonReader = new JsonTextReader(reader))
				{
					var aggregatedRootObject = _serializer.Deserialize<AggregatedRootObject>(jsonReader);
					if (aggregatedRootObject.Aggregated.Results != null && aggregatedRootObject.Aggregated.Results.Count() > 0)
					{
						foreach (var result in aggregatedRootObject.Aggregated.Results)
						{
							//add data to local database
							_databaseManagerService.AddConsumptionWeekEntity(
								new ConsumptionWeekEntity
								{
									Name = source,
									Date = DateTime.Parse(result.Timestamp),
									Value = result.Value,
									SourceType = "condo",
									ChartType = "Donut",
									Total = aggregatedRootObject.Aggregated.Total,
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
		/// Same flow as GetMonthDataAsync, but the window reaches two years back, still in monthly
		/// steps, and results go into year entities with chart type Combo. As in
		/// GetCurrentWeekDataAsync, request failures are not caught here.
		/// </summary>
		public async Task GetYearDataAsync(string source)
		{
			await CheckConnection();
			if (Constants.LoginToken == null)
				return;

			_now = DateTime.Now;
			_startTime = DateTime.Now;
			_stopTime = DateTime.Now;

			_now = _now.AddYears(-2);
			_startTime = new DateTime(_now.Year, _now.Month, _now.Day, 0, 0, 0);
			var uri = SolsatraServerUri + "api/v1/data/aggregated/condo/source/" + source + "?step=month&start=" + _startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + _stopTime.ToString("yyyy-MM-dd HH:mm:ss");
			var response = await _client.GetAsync(uri);
			response.EnsureSuccessStatusCode();
			try
			{
				using (var stream = await response.Content.ReadAsStreamAsync())
				using (var reader = new StreamReader(stream))
				using (var jsonReader = new JsonTextReader(reader))
				{
					var aggregatedRootObject = _serializer.Deserialize<AggregatedRootObject>(jsonReader);
					if (aggregatedRootObject.Aggregated.Results != null && aggregatedRootObject.Aggregated.Results.Count() > 0)
					{
						foreach (var result in aggregatedRootObject.Aggregated.Results)
						{
							//add data to local database
							_databaseManagerService.AddConsumptionYearEntity(
								new ConsumptionYearEntity
								{
									Name = source,
									Date = DateTime.Parse(result.Timestamp),
									Value = result.Value,
									SourceType = "condo",
									ChartType = "Combo",
									Total = aggregatedRootObject.Aggregated.Total,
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
        /// Gate counterpart of GetYearDataAsync: two years of monthly steps from the gate endpoint,
        /// stored as year entities with source type gate and chart type Donut.
        /// </summary>
        public async Task GetGateYearDataAsync(string source)
        {
            // Unlike the condo methods, the try also covers CheckConnection and the request, so
            // every failure in this method ends in the log.
            try
            {
                await CheckConnection();
                if (Constants.LoginToken == null)
                    return;

                _now = DateTime.Now;
                _startTime = DateTime.Now;
                _stopTime = DateTime.Now;

                _now = _now.AddYears(-2);
                _startTime = new DateTime(_now.Year, _now.Month, _now.Day, 0, 0, 0);
                // The gate path puts source directly after gate/ and follows it with a slash
                // before the query string, unlike the condo path.
                var uri = SolsatraServerUri + "api/v1/data/aggregated/gate/" + source + "/?step=month&start=" + _startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + _stopTime.ToString("yyyy-MM-dd HH:mm:ss");

                var response = await _client.GetAsync(uri);
                response.EnsureSuccessStatusCode();

                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var reader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    var aggregatedRootObject = _serializer.Deserialize<AggregatedRootObject>(jsonReader);
                    if (aggregatedRootObject.Aggregated.Results != null && aggregatedRootObject.Aggregated.Results.Count() > 0)
                    {
                        foreach (var result in aggregatedRootObject.Aggregated.Results)
                        {
                            //add data to local database
                            _databaseManagerService.AddConsumptionYearEntity(
                                new ConsumptionYearEntity
                                {
                                    Name = source,
                                    Date = DateTime.Parse(result.Timestamp),
                                    Value = result.Value,
                                    SourceType = "gate",
                                    ChartType = "Donut",
                                    Total = aggregatedRootObject.Aggregated.Total,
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
        /// Gate monthly data, stored as month entities with chart type Combo; the start is derived
        /// differently from GetMonthDataAsync, as traced below.
        /// </summary>
        public async Task GetGateMonthDataAsync(string source)
        {
            try
            {
                await CheckConnection();
                if (Constants.LoginToken == null)
                    return;

                _now = DateTime.Now;
                _startTime = DateTime.Now;
                _stopTime = DateTime.Now;

                // Subtracting the day of the month lands on the last day of the previous month,
                // then AddMonths steps back eleven more months. Called on 10 May, this gives 30
                // April, then 30 May of the previous year; AddMonths keeps the day number where it
                // fits, so the start falls on a month end only when the month lengths line up.
                _now = _now.AddDays(_now.Day * -1);
                _now = _now.AddMonths(-11);
                _startTime = new DateTime(_now.Year, _now.Month, _now.Day, 0, 0, 0);
                var uri = SolsatraServerUri + "api/v1/data/aggregated/gate/" + source + "/?step=month&start=" + _startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + _stopTime.ToString("yyyy-MM-dd HH:mm:ss");

                var response = await _client.GetAsync(uri);
                response.EnsureSuccessStatusCode();

                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var reader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    var aggregatedRootObject = _serializer.Deserialize<AggregatedRootObject>(jsonReader);
                    if (aggregatedRootObject.Aggregated.Results != null && aggregatedRootObject.Aggregated.Results.Count() > 0)
                    {
                        foreach (var result in aggregatedRootObject.Aggregated.Results)
                        {
                            //add data to local database
                            _databaseManagerService.AddConsumptionMonthEntity(
                                new ConsumptionMonthEntity
                                {
                                    Name = source,
                                    Date = DateTime.Parse(result.Timestamp),
                                    Value = result.Value,
                                    SourceType = "gate",
                                    ChartType = "Combo",
                                    Total = aggregatedRootObject.Aggregated.Total,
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
        /// Gate weekly data, stored as week entities with chart type Donut; how far back the window
        /// reaches depends on the device's UTC offset.
        /// </summary>
        public async Task GetGateWeekDataAsync(string source)
        {
            try
            {
                await CheckConnection();
                if (Constants.LoginToken == null)
                    return;

                _now = DateTime.Now;
                _startTime = DateTime.Now;
                _stopTime = DateTime.Now;

                // Built from a local DateTime, the DateTimeOffset carries the device's local UTC
                // offset at that moment.
                DateTimeOffset dateTimeOffset = new DateTimeOffset(_now);
                // Offset.Hours is only the whole-hour part, so the minutes of an offset such as
                // +05:30 are dropped, and a zero offset takes its own branch.
                if (dateTimeOffset.Offset.Hours == 0)
                {
                    _now = _now.AddDays(-9);
                }
                else
                {

                    // For non-zero offsets the look-back is 10 minus the hour offset: +2 gives 8
                    // days, +10 gives none, and -5 gives 15 days. A zero offset uses 9 days, not
                    // the 10 this formula would give.
                    _now = _now.AddDays(-(10 - dateTimeOffset.Offset.Hours));
                }
                // Unlike the other methods, the start is not rebuilt at midnight here; its time of
                // day is whatever StartOfWeek returns.
                _startTime = _now.StartOfWeek(DayOfWeek.Monday);
                var uri = SolsatraServerUri + "api/v1/data/aggregated/gate/" + source + "/?step=week&start=" + _startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + _stopTime.ToString("yyyy-MM-dd HH:mm:ss");
                var response = await _client.GetAsync(uri);
                response.EnsureSuccessStatusCode();

                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var reader = new StreamReader(stream))
                using (var jsonReader = new JsonTextReader(reader))
                {
                    var aggregatedRootObject = _serializer.Deserialize<AggregatedRootObject>(jsonReader);
                    if (aggregatedRootObject.Aggregated.Results != null && aggregatedRootObject.Aggregated.Results.Count() > 0)
                    {
                        foreach (var result in aggregatedRootObject.Aggregated.Results)
                        {
                            //add data to local database
                            _databaseManagerService.AddConsumptionWeekEntity(
                                new ConsumptionWeekEntity
                                {
                                    Name = source,
                                    Date = DateTime.Parse(result.Timestamp),
                                    Value = result.Value,
                                    SourceType = "gate",
                                    ChartType = "Donut",
                                    Total = aggregatedRootObject.Aggregated.Total,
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
        /// Requests weekly steps for a condo source over the last 70 days and stores them through
        /// AddConsumptionMonthEntity, the same call GetMonthDataAsync uses, with chart type Combo.
        /// Request failures are not caught, as in GetCurrentWeekDataAsync.
        /// </summary>
        public async Task GetWeekDataAsync(string source)
		{
			await CheckConnection();
			if (Constants.LoginToken == null)
				return;

			_now = DateTime.Now;
			_startTime = DateTime.Now;
			_stopTime = DateTime.Now;

			// Seventy days is ten weeks before today's date, and the next line takes that day from
			// midnight.
			_now = _now.AddDays(-70);
			_startTime = new DateTime(_now.Year, _now.Month, _now.Day,0,0,0);
			var uri = SolsatraServerUri + "api/v1/data/aggregated/condo/source/" + source + "?step=week&start=" + _startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + _stopTime.ToString("yyyy-MM-dd HH:mm:ss");
			var response = await _client.GetAsync(uri);
			response.EnsureSuccessStatusCode();
			try
			{
				using (var stream = await response.Content.ReadAsStreamAsync())
				using (var reader = new StreamReader(stream))
				using (var jsonReader = new JsonTextReader(reader))
				{
					var aggregatedRootObject = _serializer.Deserialize<AggregatedRootObject>(jsonReader);
					if (aggregatedRootObject.Aggregated.Results != null && aggregatedRootObject.Aggregated.Results.Count() > 0)
					{
						foreach (var result in aggregatedRootObject.Aggregated.Results)
						{
							//add data to local database
							_databaseManagerService.AddConsumptionMonthEntity(
								new ConsumptionMonthEntity
								{
									Name = source,
									Date = DateTime.Parse(result.Timestamp),
									Value = result.Value,
									SourceType = "condo",
									ChartType = "Combo",
									Total = aggregatedRootObject.Aggregated.Total,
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
		/// Requests daily steps for a condo source and stores them as week entities with chart type
		/// Combo; request failures are not caught here.
		/// </summary>
		public async Task GetDayDataAsync(string source)
		{
			await CheckConnection();
			if (Constants.LoginToken == null)
				return;

			_now = DateTime.Now;
			_startTime = DateTime.Now;
			_stopTime = DateTime.Now;


			// Going back 13 days and truncating to midnight yields 14 calendar days including
			// today: called on the 20th, the start is the 7th at 00:00:00.
			_now = _now.AddDays(-13);
			_startTime = new DateTime(_now.Year, _now.Month, _now.Day, 0, 0, 0);
			var uri = SolsatraServerUri + "api/v1/data/aggregated/condo/source/" + source + "?step=day&start=" + _startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + _stopTime.ToString("yyyy-MM-dd HH:mm:ss");
			var response = await _client.GetAsync(uri);
			response.EnsureSuccessStatusCode();
			try
			{
				using (var stream = await response.Content.ReadAsStreamAsync())
				using (var reader = new StreamReader(stream))
				using (var jsonReader = new JsonTextReader(reader))
				{
					var aggregatedRootObject = _serializer.Deserialize<AggregatedRootObject>(jsonReader);
					if (aggregatedRootObject.Aggregated.Results != null && aggregatedRootObject.Aggregated.Results.Count() > 0)
					{
						// Rows are added one at a time with no check here for points stored by an
						// earlier call; whether repeats are merged depends on
						// AddConsumptionWeekEntity.
						foreach (var result in aggregatedRootObject.Aggregated.Results)
						{
							//add data to local database
							_databaseManagerService.AddConsumptionWeekEntity(
								new ConsumptionWeekEntity
								{
									Name = source,
									Date = DateTime.Parse(result.Timestamp),
									Value = result.Value,
									SourceType = "condo",
									ChartType = "Combo",
									Total = aggregatedRootObject.Aggregated.Total,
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

	}
}

using System;
using System.Net.Http;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Telnorex.Models;
using Telnorex.Models.Aggregated;
using System.Linq;
using Telnorex.Commons;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Plugin.Settings.Abstractions;
using Telnorex.DataAccess.Interfaces;
using Telnorex.DataAccess.Databases.Entities;
using System.Runtime.Serialization;

namespace Telnorex.Services
{
    public partial class SolsatraService
    {
        public async Task GetDonutYearAggregated(string source)
        {
            await CheckConnection();
            if (Constants.LoginToken != null)
            {
                _now = DateTime.Now;
                _startTime = DateTime.Now;
                _stopTime = DateTime.Now;
                // Subtracting one year before taking the year means the window opens on 1 January
                // of last year and runs to now, e.g. on 2024-05-10 14:00 start is 2023-01-01
                // 00:00:00, so the result holds more than twelve months.
                _now = _now.AddYears(-1);
                _startTime = new DateTime(_now.Year, 1, 1, 0, 0, 0);
                string uri = SolsatraServerUri + "api/v1/data/aggregated/condo/source/" + source + "?step=year" + "&start=" + _startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + _stopTime.ToString("yyyy-MM-dd HH:mm:ss");

                var response = await _client.GetAsync(uri);
                // A non-success status throws here, outside the try below, so it reaches the
                // caller uncaught.
                response.EnsureSuccessStatusCode();
                try
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    using (var jsonReader = new JsonTextReader(reader))
                    {
                        AggregatedRootObject aggregated = _serializer.Deserialize<AggregatedRootObject>(jsonReader);
                        // The null-conditional chain yields null on a missing object or list, and
                        // null > 0 is false, so an empty or absent result set stores nothing for
                        // this source.
                        if (aggregated.Aggregated?.Results?.Count() > 0)
                        {
                            foreach (Telnorex.Models.Aggregated.Result result in aggregated.Aggregated.Results)
                            {
                                // Every row of one response carries the same Total, the aggregate
                                // for the whole window, next to its own per-timestamp Value.
                                var consumptionYearEntity = new ConsumptionYearEntity() { Name = source, Date = DateTime.Parse(result.Timestamp), Value = result.Value, SourceType = "condo", ChartType = "Donut", Total = aggregated.Aggregated.Total };
                                _databaseManagerService.AddConsumptionYearEntity(consumptionYearEntity);
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    Xamarin.Forms.DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                }
            }

        }

        public async Task GetDonutMonthAggregated(string source)
        {
            await CheckConnection();
            if (Constants.LoginToken != null)
            {
                _now = DateTime.Now;
                _startTime = DateTime.Now;
                _stopTime = DateTime.Now;
                // The start is the first day of the previous calendar month at midnight, e.g. on
                // 2024-03-15 start is 2024-02-01 00:00:00; AddMonths clamps the day, so 31 March
                // gives 29 February and the month stays right.
                _now = _now.AddMonths(-1);
                _startTime = new DateTime(_now.Year, _now.Month, 1, 0, 0, 0);
                string uri = SolsatraServerUri + "api/v1/data/aggregated/condo/source/" + source + "?step=month" + "&start=" + _startTime.ToString("yyyy-MM-dd HH:mm:ss") + "&stop=" + _stopTime.ToString("yyyy-MM-dd HH:mm:ss");

                var response = await _client.GetAsync(uri);
                response.EnsureSuccessStatusCode();
                try
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var reader = new StreamReader(stream))
                    using (var jsonReader = new JsonTextReader(reader))
                    {

                        AggregatedRootObject aggregated = _serializer.Deserialize<AggregatedRootObject>(jsonReader);
                        if (aggregated.Aggregated.Results?.Count() > 0)
                        {
                            foreach (Telnorex.Models.Aggregated.Result result in aggregated.Aggregated.Results)
                            {

                                var consumptionMonthEntity = new ConsumptionMonthEntity() { Name = source, Date = DateTime.Parse(result.Timestamp), Value = result.Value, SourceType = "condo", ChartType = "Donut", Total = aggregated.Aggregated.Total };
                                _databaseManagerService.AddConsumptionMonthEntity(consumptionMonthEntity);
                            }

                        }
                    }


                }
                catch (Exception ex)
                {
                    Xamarin.Forms.DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                }
            }

        }
    }
}

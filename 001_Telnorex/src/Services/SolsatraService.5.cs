using System;
using System.Net.Http;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Telnorex.Models;
using Telnorex.Models.All;
using Telnorex.Models.Aggregated;
using Telnorex.Models.GetUser;
using System.Linq;
using Telnorex.Commons;
using System.Threading.Tasks;
using Xamarin.Forms;
using Telnorex.Models.GetMan;
using Telnorex.Models.GetAlertCategory;
using Telnorex.Models.GetLostAndFounds;
using Telnorex.Models.GetAlerts;
using Telnorex.Models.GetDashboardConsumption;
using Telnorex.Models.GetCondoOccupants;
using Xamarin.Forms.PlatformConfiguration;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Telnorex.Models.GetBanners;
using Telnorex.Models.GetCondoStaff;
using Telnorex.Models.GetCondoMan;
using Plugin.Settings.Abstractions;
using Telnorex.Models.GetCondoStaffDetails;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models.GetPackages;
using Telnorex.Models.GetProcedures;
using Telnorex.Models.GetBootProcedures;
using Telnorex.Models.GetContactUs;
using Telnorex.Models.GetSchedules;
using Telnorex.Models.CondoInformation;
using Telnorex.Models.GetServiceInformation;
using Telnorex.Models.GetTickets;
using Telnorex.Models.GetFeedbacks;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Models.GetFees;
using Telnorex.Models.GetUserToken;
using Telnorex.Models.RefreshToken;
using Telnorex.Models.GetUserInfo;
using System.Runtime.Serialization;
using Telnorex.Models.GetHousehold;
using Telnorex.Models.GetProfile;

namespace Telnorex.Services
{
    public partial class SolsatraService
    {
        public async Task<bool> PostFeedback(Feedback newFeedback)
        {
            await CheckConnection();
            if (Constants.LoginToken != null)
            {
                string url = SolsatraServerUri + "api/v1/admin/feedbacks";

                // Dates are sent as "yyyy-MM-dd HH:mm:ss", the same format the aggregated queries
                // use for start and stop.
                var content = new StringContent(JsonConvert.SerializeObject(newFeedback, new JsonConverter[] { new Newtonsoft.Json.Converters.IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" } }), Encoding.UTF8, "application/json");
                await _client.PostAsync(url, content);
                // True only means a token existed and the post was sent; the response status is
                // not inspected.
                return true;
            }
            return false;
        }


        public async Task UpdateAllDBAsync()
        {

            // Both consumption screens are told loading has restarted before any table is cleared,
            // so they don't draw from half-emptied data.
            MessagingCenter.Send("Consumption", "FinishLoading", false);
            MessagingCenter.Send("ConsumptionDetails", "FinishLoading", false);
            Constants.IsServiceAggregatedRunning = true;
            Constants.IsServiceAggregatedDetailsRunning = true;
            // Sources are refetched before the loops because the list read back from the database
            // drives every per-source request below.
            _databaseManagerService.DeleteAllSources();
            await GetSources();
            var SourceList = _databaseManagerService.GetSources();
           // Old year, month and week rows are dropped once, before the loops, because each Get*
           // method only appends; skipping this would duplicate every chart point.
           _databaseManagerService.DeleteConsumptionYearEntity();
           _databaseManagerService.DeleteConsumptionMonthEntity();
           _databaseManagerService.DeleteConsumptionWeekEntity();
           if (SourceList != null)
           {
               foreach (var source in SourceList)
               {
                   await GetDonutYearAggregated(source.Name);
                   await GetDonutMonthAggregated(source.Name);
                   await GetDonutWeekAggregated(source.Name);
               }
               // The donut pass finishes and signals the summary screen before the slower combo
               // and building passes start, so that screen can show data early.
               Constants.IsServiceAggregatedRunning = false;
               MessagingCenter.Send("Consumption", "FinishLoading", true);
           }
           if (SourceList != null)
           {
               foreach (var source in SourceList)
               {
                   await GetComboYearAggregated(source.Name);
                   await GetComboMonthAggregated(source.Name);
                   await GetComboWeekAggregated(source.Name);
               }
               // Building comparison data is fetched for the fixed neighbour sources in Constants,
               // not for the sources just downloaded.
               foreach (var source in Constants.ConsumptionNeighbourSources)
               {
                   await GetComboYearBuildingAggregated(source);
                   await GetComboMonthBuildingAggregated(source);
                   await GetComboWeekBuildingAggregated(source);
               }
             
               Constants.IsServiceAggregatedDetailsRunning = false;

               MessagingCenter.Send("ConsumptionDetails", "FinishLoading", true);
           }
           // The timestamp is recorded even when SourceList is null and nothing was loaded.
           Settings.DateTimeDownloadAggregated = DateTime.Now;
        }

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
                // A non-success status throws here, outside the try below, so it reaches
                // UpdateAllDBAsync uncaught and stops the remaining sources and the FinishLoading
                // messages.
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

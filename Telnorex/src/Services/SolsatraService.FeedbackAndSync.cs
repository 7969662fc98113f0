/*
 * Sends user feedback to the Solsatra server and rebuilds the locally stored consumption
 * aggregates. PostFeedback serializes a Feedback as JSON and posts it only when a login token
 * exists. UpdateAllDBAsync reloads the source list and clears the year, month and week tables. It
 * then downloads donut aggregates for each source before combo aggregates for each source and each
 * neighbour building. The two Constants running flags and MessagingCenter "FinishLoading" messages
 * mark when each phase starts and ends.
 */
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
        public async Task<bool> PostFeedback(Feedback newFeedback)
        {
            await CheckConnection();
            if (Constants.LoginToken != null)
            {
                string url = SolsatraServerUri + "api/v1/admin/feedbacks";

                // Dates are written in the fixed "yyyy-MM-dd HH:mm:ss" layout, with no "T"
                // separator and no offset.
                var content = new StringContent(JsonConvert.SerializeObject(newFeedback, new JsonConverter[] { new Newtonsoft.Json.Converters.IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" } }), Encoding.UTF8, "application/json");
                // The response is not read, so true only means a post was sent while a token was
                // present.
                await _client.PostAsync(url, content);
                return true;
            }
            return false;
        }


        public async Task UpdateAllDBAsync()
        {

            // False tells both subscribers that loading has begun; each receives true only after
            // its own phase finishes.
            MessagingCenter.Send("Consumption", "FinishLoading", false);
            MessagingCenter.Send("ConsumptionDetails", "FinishLoading", false);
            Constants.IsServiceAggregatedRunning = true;
            Constants.IsServiceAggregatedDetailsRunning = true;
            // Sources are deleted, fetched by GetSources, then read back from the database, so the
            // loops below use the refreshed list.
            _databaseManagerService.DeleteAllSources();
            await GetSources();
            var SourceList = _databaseManagerService.GetSources();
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
               // The donut phase ends here, so "Consumption" listeners are notified before the
               // combo downloads start.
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
               // Neighbour building aggregates are fetched only when the source list is non-null.
               foreach (var source in Constants.ConsumptionNeighbourSources)
               {
                   await GetComboYearBuildingAggregated(source);
                   await GetComboMonthBuildingAggregated(source);
                   await GetComboWeekBuildingAggregated(source);
               }
             
               Constants.IsServiceAggregatedDetailsRunning = false;

               MessagingCenter.Send("ConsumptionDetails", "FinishLoading", true);
           }
           // The timestamp is stored every time the method reaches its end, even when no sources
           // were returned.
           Settings.DateTimeDownloadAggregated = DateTime.Now;
        }
    }
}

/*
 * Refreshes the locally stored data in three stages: instantaneous readings, aggregated
 * consumption, then advices. Each stage runs when Settings.IsFirstDownloadAfterConnection is set
 * or a staleness check on SolsatraService says so. The instant and advice stages empty their
 * tables before refetching, raise a Constants running flag while they work, record a download
 * time, and announce start and end through MessagingCenter with false then true. Home data is
 * rebuilt and broadcast between the first and second stages on every call.
 */
using System;
using Telnorex.Commons;
using Telnorex.Interfaces;
using Xamarin.Forms;

namespace Telnorex.Services
{
    public class BackgroundTimerService : IBackgroundTimerService
    {
        /// <summary>
        /// Being async void, it gives callers no task to await, so they follow progress through the
        /// MessagingCenter messages and the flags set below.
        /// </summary>
        public async void GetAllData()
        {
            DatabaseManagerService databaseManagerService = null;

            try
            {
                databaseManagerService = new DatabaseManagerService();
            }
            catch (Exception e)
            {
                DependencyService.Get<DataAccess.Interfaces.ILogService>().WriteLog(e.ToString());
            }

            var solsatraService = new SolsatraService();

            if (Settings.IsFirstDownloadAfterConnection || SolsatraService.AreInstantaneousDataNotRefresh())
            {
                MessagingCenter.Send("Instantaneous", "FinishLoading", false);
                Constants.IsServiceInstantaneousRunning = true;
                databaseManagerService.DeleteConsumptionInstants();
                databaseManagerService.DeleteBonusInstants();
                databaseManagerService.DeleteCarbonFootprintInstants();
                databaseManagerService.DeleteBuildingInstants();
                databaseManagerService.DeleteHousingInstants();
                await solsatraService.GetConsumptionInstants();
                await solsatraService.GetBonusInstants();
                await solsatraService.GetCarbonFootprintInstants();
                await solsatraService.GetBuildingInstants();
                await solsatraService.GetHousingInstants();
                Settings.DateTimeDownloadInstantaneous = DateTime.Now;
                Constants.IsServiceInstantaneousRunning = false;
                MessagingCenter.Send("Instantaneous", "FinishLoading", true);
            }

            // Built once the instants are saved: the home's CO2 is read from the carbon table.
            var homeDataService = new HomeDataService();
            var homeData = await homeDataService.GetHomeDataAsync();
            MessagingCenter.Send("Home", "Refresh", homeData);

            // Unlike the other two stages, this one clears no table, sets no running flag and
            // stamps no download time here.
            if (Settings.IsFirstDownloadAfterConnection || SolsatraService.AreAggregatedDataNotRefreshed())
                await solsatraService.GetConsumptionData();
            
            if (Settings.IsFirstDownloadAfterConnection || SolsatraService.AreAdvicesNotRefreshed())
            {
                MessagingCenter.Send("Advices", "FinishLoading", false);
                Constants.IsServiceAdvicesRunning = true;
                databaseManagerService.DeleteAdvices();
                databaseManagerService.DeleteAdvicesCategory();
                await solsatraService.GetAdvices();
                Settings.DateTimeDownloadAdvices = DateTime.Now;
                Constants.IsServiceAdvicesRunning = false;
                MessagingCenter.Send("Advices", "FinishLoading", true);
            }

            // Cleared only after all three stages, so the first call after a connection forces
            // every stage regardless of the staleness checks.
            Settings.IsFirstDownloadAfterConnection = false;

            // Sends AllData/Downloaded just once, the first time a pass ends with this setting
            // still false.
            if (!Settings.IsAllDataDownloaded)
            {
                Settings.IsAllDataDownloaded = true;
                MessagingCenter.Send("AllData", "Downloaded", true);
            }
                
        }
    }
}

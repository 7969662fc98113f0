/*
 * Reads saved consumption and home data through the database manager and filters or completes it
 * for display. The combo chart queries load all year, month or week consumption entities and keep
 * those with ChartType "Combo" and SourceType "building" or "condo". They narrow by Name unless
 * the selector is "Tout". Building queries first pass the selector through
 * SourceNameToBuildingSourceName, while condo queries compare the raw argument. Every method logs
 * any exception through the ILogService got from DependencyService and returns an empty list or a
 * new HomeEntity, so callers never get null from a caught failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Xamarin.Forms;

namespace Telnorex.Services
{
	public partial class SolsatraService
	{
        /// <summary>
        /// For Combo Chart - with building agregate
        /// </summary>
        /// <returns></returns>
        public List<ConsumptionYearEntity> GetSavedComboYearBuildingAggregate(string sourceType) // sourceType = (Tout, condo, building)
        {
            // A null collection from the database manager would make Where throw, which lands in
            // the catch and yields an empty list rather than null.
            try
            {
                var allConsumptionsYear = _databaseManagerService.GetConsumptionYearEntities();
                // The "Tout" test below runs on the converted value, so whether "Tout" still
                // selects every building depends on what this conversion returns for it.
                var buildingSourceType = SourceNameToBuildingSourceName(sourceType);
                // Name matching uses ==, an exact ordinal comparison, so a converted name
                // differing only in case matches no rows and gives an empty list.
                return buildingSourceType == "Tout" ? allConsumptionsYear.Where(i => i.SourceType == "building" && i.ChartType == "Combo").ToList() : allConsumptionsYear.Where(i => i.SourceType == "building" && i.ChartType == "Combo" && i.Name == buildingSourceType).ToList();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex + "");
                return new List<ConsumptionYearEntity>();
            }
        }

        /// <summary>
        /// For Combo Chart - non building agregate
        /// </summary>
        /// <returns></returns>
        public List<ConsumptionMonthEntity> GetSavedComboMonthAggregate(string sourceType)
        {
            try
            {
                var allConsumptionsMonth = _databaseManagerService.GetConsumptionMonthEntity();
                // For example, sourceType "Tout" keeps every condo combo month row, while any
                // other value keeps only condo combo rows whose Name equals it exactly.
                return sourceType == "Tout" ? allConsumptionsMonth.Where(i => i.SourceType == "condo" && i.ChartType == "Combo").ToList() : allConsumptionsMonth.Where(i => i.SourceType == "condo" && i.ChartType == "Combo" && i.Name == sourceType).ToList();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex + "");
                return new List<ConsumptionMonthEntity>();
            }
        }

        /// <summary>
        /// For Combo Chart - with building agregate
        /// </summary>
        /// <returns></returns>
	    public List<ConsumptionMonthEntity> GetSavedComboMonthBuildingAggregate(string sourceType) // sourceType = (Tout, condo, building)
	    {
	        try
	        {
	            var allConsumptionsMonth = _databaseManagerService.GetConsumptionMonthEntity();
	            // Same conversion step as the year query, applied to the month selector.
	            var buildingSourceType = SourceNameToBuildingSourceName(sourceType);

	            // Same two-branch filter as the year query, only over month entities.
	            return buildingSourceType == "Tout" ? allConsumptionsMonth.Where(i => i.SourceType == "building" && i.ChartType == "Combo").ToList() : allConsumptionsMonth.Where(i => i.SourceType == "building" && i.ChartType == "Combo" && i.Name == buildingSourceType).ToList();
	        }
	        catch (Exception ex)
	        {
	            DependencyService.Get<ILogService>().WriteLog(ex + "");
	            return new List<ConsumptionMonthEntity>();
	        }
	    }

        /// <summary>
        /// For Combo Chart - Non building aggregate
        /// </summary>
        /// <returns></returns>
        public List<ConsumptionWeekEntity> GetSavedComboWeekAggregate(string sourceType)
        {
            try
            {
                var allConsumptionsWeek = _databaseManagerService.GetConsumptionWeekEntity();

                // Week counterpart of the condo month query; no name conversion is applied here
                // either.
                return sourceType == "Tout"
                    ? allConsumptionsWeek.Where(
                        i => i.SourceType == "condo" && i.ChartType == "Combo")
                        .ToList()
                    : allConsumptionsWeek.Where(
                            i =>
                                i.SourceType == "condo" && i.ChartType == "Combo" &&
                                i.Name == sourceType)
                        .ToList();
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex + "");
                return new List<ConsumptionWeekEntity>();
            }
        }

	    /// <summary>
	    /// For Combo Chart - with building agregate
	    /// </summary>
	    /// <returns></returns>
	    public List<ConsumptionWeekEntity> GetSavedComboWeekBuildingAggregate(string sourceType) // sourceType = (Tout, condo, building)
	    {
	        try
	        {
	            var allConsumptionsWeek = _databaseManagerService.GetConsumptionWeekEntity();
	            // Building names again go through the conversion before the "Tout" check.
	            var buildingSourceType = SourceNameToBuildingSourceName(sourceType);

	            // Only SourceType "building" rows are kept in both branches; condo week rows never
	            // appear in this result.
	            return buildingSourceType == "Tout"
	                ? allConsumptionsWeek.Where(
	                    i => i.SourceType == "building" && i.ChartType == "Combo")
	                    .ToList()
	                : allConsumptionsWeek.Where(
	                        i =>
	                            i.SourceType == "building" && i.ChartType == "Combo" &&
	                            i.Name == buildingSourceType)
	                    .ToList();
	        }
	        catch (Exception ex)
	        {
	            DependencyService.Get<ILogService>().WriteLog(ex + "");
	            return new List<ConsumptionWeekEntity>();
	        }
	    }

	    public HomeEntity GetSavedHomeData()
	    {
	        try
	        {
                // With no row yet, an empty entity (id 0) gets the placeholders below.
                var home = _databaseManagerService.GetHomeEntity() ?? new HomeEntity();

                // A single blank field is enough to replace every text field listed below,
                // including ones that held real values.
                if (IsHomeEmpty(home))
                {
                    // The store and light texts get their own lights-and-shutters default, and the
                    // room name and temperature have dedicated defaults; the rest share
                    // DefaultValue.
                    home.StoreText = DefaultValueLightsAndShutters;
                    home.TomorrowMorningTempText = DefaultValue;
                    home.TomorrowMorningTitleText = DefaultValue;
                    home.TomorrowNoonTempText = DefaultValue;
                    home.TomorrowNoonTitleText = DefaultValue;
                    home.ActualTempText = DefaultValue;
                    home.BonusText = DefaultValue;
                    home.Co2Text = DefaultValue;
                    home.LightText = DefaultValueLightsAndShutters;
                    home.EconomyEuroText = DefaultValue;
                    home.EconomyWattText = DefaultValue;
                    home.HomePlaceText = DefaultRoomName;
                    home.HomeTempText = DefaultRoomTemperature;
                }

	            // The placeholders are set only on the returned object; this method does not write
	            // them back through the database manager.
	            return home;
	        }
	        catch (Exception ex)
	        {
	            DependencyService.Get<ILogService>().WriteLog(ex + "");
	            // Unlike the no-row path, a failure returns a bare entity without placeholder
	            // texts.
	            return new HomeEntity();
	        }
	    }

	   private bool IsHomeEmpty(HomeEntity home)
       {
			// Only the empty string counts as blank here; a null field is not equal to "" and does
			// not trigger defaults. The image fields and RefreshDateTime are tested but not
			// overwritten by the caller.
			return home.Id == 0 || home.ActualTempImage == "" || home.ActualTempText == "" || home.BonusText == "" || home.Co2Text == "" || home.EconomyEuroText == "" || home.EconomyWattText == "" || home.HomePlaceText == "" || home.HomeTempText == "" || home.LightText == "" || home.RefreshDateTime == "" || home.StoreText == "" || home.TomorrowMorningTempImage == "" || home.TomorrowMorningTempText == "" || home.TomorrowMorningTitleText == "" || home.TomorrowNoonTempImage == "" || home.TomorrowNoonTempText == "" || home.TomorrowNoonTitleText == "";
       }
    }
}

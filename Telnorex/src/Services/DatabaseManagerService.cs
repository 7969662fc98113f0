/*
 * Wraps one business object per local table behind one-line methods, so callers such as the
 * background refresh work with typed entities. Most tables follow the same shape: Add inserts one
 * row or a list, Delete empties the whole table, and Get turns every row into a new List. The
 * background refresh relies on the Delete-then-Add pairing to replace a table's contents. All
 * business objects are created together in the constructor and held for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Xamarin.Forms;
using Telnorex.Business.Database;

namespace Telnorex.Services
{
    /// <summary>
    /// Holds no state besides its business objects, so a new instance can be made per use, as the
    /// background refresh does.
    /// </summary>
    public class DatabaseManagerService
    {
        /// <summary>
        /// Readonly and set only in the constructor, with one business object per table and none
        /// shared between tables.
        /// </summary>
        private readonly AnimationBusiness       _animationBusiness;
        private readonly HomeBusiness            _homeBusiness;
        private readonly ConsumptionYearBusiness _consumptionYearBusiness;
        private readonly ConsumptionMonthBusiness _consumptionMonthBusiness;
        private readonly ConsumptionWeekBusiness _consumptionWeekBusiness;
        private readonly ConsumptionInstantBusiness _consumptionInstantBusiness;
        private readonly BonusInstantBusiness _bonusInstantBusiness;
        private readonly CarbonFootprintInstantaneousBusiness _carbonFootprintInstantaneousBusiness;
        private readonly BuildingInstantaneousBusiness _buildingInstantaneousBusiness;
        private readonly HousingInstantaneousBusiness _housingInstantaneousBusiness;
        private readonly SourceBusiness          _sourceBusiness;
        private readonly AdviceBusiness          _adviceBusiness;
        private readonly AdviceCategoryBusiness  _adviceCategoryBusiness;
        private readonly NotificationBusiness    _notificationBusiness;
        private readonly IntervalBusiness        _intervalBusiness;
        private readonly ApplianceIntervalBusiness _applianceIntervalBusiness;
        private readonly ApplianceIntervalDayBusiness _applianceIntervalDayBusiness;

        public DatabaseManagerService()
        {
            // One try covers all seventeen constructions. If one throws, the error is logged, that
            // field and every later one in this order stay null, and the constructor still
            // returns. A later call through a null field then throws NullReferenceException.
            try
            {
                _animationBusiness                   = new AnimationBusiness();
                _homeBusiness                        = new HomeBusiness();
                _consumptionYearBusiness             = new ConsumptionYearBusiness();
                _consumptionWeekBusiness             = new ConsumptionWeekBusiness();
                _consumptionMonthBusiness            = new ConsumptionMonthBusiness();
                _consumptionInstantBusiness          = new ConsumptionInstantBusiness();
                _bonusInstantBusiness                = new BonusInstantBusiness();
                _buildingInstantaneousBusiness       = new BuildingInstantaneousBusiness();
                _housingInstantaneousBusiness        = new HousingInstantaneousBusiness();
                _carbonFootprintInstantaneousBusiness = new CarbonFootprintInstantaneousBusiness();
                _sourceBusiness                      = new SourceBusiness();
                _adviceBusiness                      = new AdviceBusiness();
                _adviceCategoryBusiness              = new AdviceCategoryBusiness();
                _notificationBusiness                = new NotificationBusiness();
                _intervalBusiness                    = new IntervalBusiness();
                _applianceIntervalBusiness           = new ApplianceIntervalBusiness();
                _applianceIntervalDayBusiness        = new ApplianceIntervalDayBusiness();
            }
            catch (Exception e)
            {
                DependencyService.Get<ILogService>().WriteLog(e.ToString());
            }
        }

        public void AddAnimationToDatabase(AnimationEntity animation) => _animationBusiness.InsertItem(animation);

        /// <summary>
        /// Treats the home table as a single row: the first row returned is used, and null comes
        /// back when the table is empty.
        /// </summary>
        public HomeEntity GetHomeEntity() => _homeBusiness.GetItems().FirstOrDefault();

        /// <summary>
        /// Uses InsertOrReplaceItem rather than InsertItem, as UpdateNotification does; every other
        /// adder only inserts.
        /// </summary>
        public void AddOrUpdateHomeEntity(HomeEntity entity) => _homeBusiness.InsertOrReplaceItem(entity);

        /// <summary>
        /// ToList gives each caller its own List, though the entities in it are the ones GetItems
        /// returned.
        /// </summary>
        public List<ConsumptionYearEntity> GetConsumptionYearEntities() => _consumptionYearBusiness.GetItems().ToList();

        public void AddConsumptionYearEntity(ConsumptionYearEntity entity) => _consumptionYearBusiness.InsertItem(entity);

        /// <summary>
        /// Empties the whole year table. No delete for a single row exists, so updating yearly data
        /// means deleting everything and adding each row again.
        /// </summary>
        public void DeleteConsumptionYearEntity() => _consumptionYearBusiness.DeleteAllItems();

        public List<ConsumptionMonthEntity> GetConsumptionMonthEntity() => _consumptionMonthBusiness.GetItems().ToList();

        public void AddConsumptionMonthEntity(ConsumptionMonthEntity entity) => _consumptionMonthBusiness.InsertItem(entity);

        public void DeleteConsumptionMonthEntity() => _consumptionMonthBusiness.DeleteAllItems();

        public List<ConsumptionWeekEntity> GetConsumptionWeekEntity() => _consumptionWeekBusiness.GetItems().ToList();

        public void AddConsumptionWeekEntity(ConsumptionWeekEntity entity) => _consumptionWeekBusiness.InsertItem(entity);

        public void DeleteConsumptionWeekEntity() => _consumptionWeekBusiness.DeleteAllItems();

        /// <summary>
        /// The background refresh calls this before refetching consumption instants, so the table
        /// stays empty while that download runs.
        /// </summary>
        public void DeleteConsumptionInstants() => _consumptionInstantBusiness.DeleteAllItems();

        public void AddConsumptionInstant(ConsumptionInstantaneousEntity instant) => _consumptionInstantBusiness.InsertItem(instant);

        public List<ConsumptionInstantaneousEntity> GetConsumptionInstants() => _consumptionInstantBusiness.GetItems().ToList();

        public void DeleteBonusInstants() => _bonusInstantBusiness.DeleteAllItems();

        public void AddBonusInstant(BonusInstantaneousEntity instant) => _bonusInstantBusiness.InsertItem(instant);

        public List<BonusInstantaneousEntity> GetBonusInstants() => _bonusInstantBusiness.GetItems().ToList();

        public void DeleteCarbonFootprintInstants() => _carbonFootprintInstantaneousBusiness.DeleteAllItems();

        public void AddCarbonFootprintInstant(CarbonFootprintInstantaneousEntity instant) => _carbonFootprintInstantaneousBusiness.InsertItem(instant);

        public void DeleteBuildingInstants() => _buildingInstantaneousBusiness.DeleteAllItems();

        public void AddBuildingInstant(BuildingInstantaneousEntity instant) => _buildingInstantaneousBusiness.InsertItem(instant);

        public List<BuildingInstantaneousEntity> GetBuildingInstants() => _buildingInstantaneousBusiness.GetItems().ToList();

        public void DeleteHousingInstants() => _housingInstantaneousBusiness.DeleteAllItems();

        public void AddHousingInstant(HousingInstantaneousEntity instant) => _housingInstantaneousBusiness.InsertItem(instant);

        public List<HousingInstantaneousEntity> GetHousingInstants() => _housingInstantaneousBusiness.GetItems().ToList();

        public List<CarbonFootprintInstantaneousEntity> GetCarbonFootprintInstants() => _carbonFootprintInstantaneousBusiness.GetItems().ToList();

        public void DeleteAllSources() => _sourceBusiness.DeleteAllItems();

        /// <summary>
        /// Adds a whole list in one InsertItems call, where most other adders take a single entity.
        /// </summary>
        public void AddSources(List<SourceEntity> sources) => _sourceBusiness.InsertItems(sources);

        public List<SourceEntity> GetSources() => _sourceBusiness.GetItems().ToList();

        /// <summary>
        /// Intervals are only added and cleared as a whole here; GetIntervalBySource is their only
        /// read path.
        /// </summary>
        public void AddInterval(IntervalEntity interval) => _intervalBusiness.InsertItem(interval);

        public void DeleteAllIntervals() => _intervalBusiness.DeleteAllItems();

        /// <summary>
        /// The aggregation slots stored for one source, matched on the exact source name.
        /// </summary>
        public List<IntervalEntity> GetIntervalBySource(string source) => _intervalBusiness.GetItems().Where(i => i.SourceName == source).ToList();

        /// <summary>
        /// Appliance intervals and their days can only be added through this class; it offers no
        /// read or delete for them.
        /// </summary>
        public void AddApplianceInterval(ApplianceIntervalEntity applianceInterval) => _applianceIntervalBusiness.InsertItem(applianceInterval);

        public void AddApplianceIntervalDay(ApplianceIntervalDayEntity applianceIntervalDay) => _applianceIntervalDayBusiness.InsertItem(applianceIntervalDay);

        /// <summary>
        /// _adviceBusiness is only emptied here and read by id; new advice data is written through
        /// AddAdvices on the category business.
        /// </summary>
        public void DeleteAdvices() => _adviceBusiness.DeleteAllItems();

        public void DeleteAdvicesCategory() => _adviceCategoryBusiness.DeleteAllItems();

        public List<AdviceCategoryEntity> GetAdviceCategories() => _adviceCategoryBusiness.GetItems().ToList();

        public AdviceEntity GetAdviceById(int id) => _adviceBusiness.Get(id);

        /// <summary>
        /// Takes categories, not advices, and passes true as the second InsertItems argument, which
        /// the other InsertItems call here does not.
        /// </summary>
        public void AddAdvices(List<AdviceCategoryEntity> adviceCategories) => _adviceCategoryBusiness.InsertItems(adviceCategories, true);

        public void AddNotification(NotificationEntity notification) => _notificationBusiness.InsertItem(notification);

        public List<NotificationEntity> GetNotifications() => _notificationBusiness.GetItems().ToList();

        /// <summary>
        /// Differs from AddNotification only in calling InsertOrReplaceItem instead of InsertItem.
        /// </summary>
        public void UpdateNotification(NotificationEntity notification) => _notificationBusiness.InsertOrReplaceItem(notification);
    }
}

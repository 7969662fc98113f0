/*
 * Every class here is an empty or near-empty subclass, so reads and writes go through the members
 * DatabaseAccess already offers. AnimationBusiness and AdviceBusiness are the only ones that add
 * anything: a Get by id that forwards to the base GetItem.
 */
namespace Telnorex.Business.Database
{
    using Telnorex.DataAccess.Databases;
    using Telnorex.DataAccess.Databases.Entities;

    // One store per local table; each is the data layer's DatabaseAccess for its entity.

    public class AnimationBusiness : DatabaseAccess<AnimationEntity>
    {
        /// <summary>
        /// Looks up a stored clip by its key. What comes back when no row has that id is decided by
        /// GetItem.
        /// </summary>
        public AnimationEntity Get(int id) => GetItem(id);
    }

    public class AdviceBusiness : DatabaseAccess<AdviceEntity>
    {
        /// <summary>
        /// AdviceEntity keeps the server's id as its primary key, so an id received from the
        /// server, such as a notification's IdAdvice, can be looked up here directly.
        /// </summary>
        public AdviceEntity Get(int id) => GetItem(id);
    }

    public class HomeBusiness : DatabaseAccess<HomeEntity> { }

    public class ConsumptionYearBusiness : DatabaseAccess<ConsumptionYearEntity> { }

    public class ConsumptionMonthBusiness : DatabaseAccess<ConsumptionMonthEntity> { }

    public class ConsumptionWeekBusiness : DatabaseAccess<ConsumptionWeekEntity> { }

    public class ConsumptionInstantBusiness : DatabaseAccess<ConsumptionInstantaneousEntity> { }

    public class BonusInstantBusiness : DatabaseAccess<BonusInstantaneousEntity> { }

    public class CarbonFootprintInstantaneousBusiness : DatabaseAccess<CarbonFootprintInstantaneousEntity> { }

    public class BuildingInstantaneousBusiness : DatabaseAccess<BuildingInstantaneousEntity> { }

    public class HousingInstantaneousBusiness : DatabaseAccess<HousingInstantaneousEntity> { }

    public class SourceBusiness : DatabaseAccess<SourceEntity> { }

    public class AdviceCategoryBusiness : DatabaseAccess<AdviceCategoryEntity> { }

    public class NotificationBusiness : DatabaseAccess<NotificationEntity> { }

    public class IntervalBusiness : DatabaseAccess<IntervalEntity> { }

    /// <summary>
    /// Holds the single timestamped readings, while ApplianceIntervalDayBusiness holds one mean
    /// value per appliance and interval.
    /// </summary>
    public class ApplianceIntervalBusiness : DatabaseAccess<ApplianceIntervalEntity> { }

    public class ApplianceIntervalDayBusiness : DatabaseAccess<ApplianceIntervalDayEntity> { }
}

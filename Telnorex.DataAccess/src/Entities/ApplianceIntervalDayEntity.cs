using SQLite.Net.Attributes;

namespace Telnorex.DataAccess.Databases.Entities
{
    /// <summary>
    /// Mean value of an appliance's readings over one interval.
    /// </summary>
    public class ApplianceIntervalDayEntity : EntityBase
    {
        public ApplianceIntervalDayEntity()
        {
        }

        #region Properties

        [PrimaryKey, AutoIncrement]
        public override int Id { get; set; }

        public string ApplianceName { get; set; }

        public double Value { get; set; }

        #endregion
    }
}

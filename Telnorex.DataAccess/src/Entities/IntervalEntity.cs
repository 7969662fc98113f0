using SQLite.Net.Attributes;

namespace Telnorex.DataAccess.Databases.Entities
{
    /// <summary>
    /// Aggregation slot of a source: Name is the slot asked for, Hours the look-back from now.
    /// </summary>
    public class IntervalEntity : EntityBase
    {
        public IntervalEntity()
        {
        }

        #region Properties

        [PrimaryKey, AutoIncrement]
        public override int Id { get; set; }

        public string Name { get; set; }

        public double Hours { get; set; }

        public string SourceName { get; set; }

        #endregion
    }
}

/*
 * Row of the local SQLite store holding one timestamped value of a named appliance, together with
 * the begin and end of the interval it was read in.
 */
using System;
using SQLite.Net.Attributes;

namespace Telnorex.DataAccess.Databases.Entities
{
    /// <summary>
    /// One reading of an appliance within an interval.
    /// </summary>
    public class ApplianceIntervalEntity : EntityBase
    {
        public ApplianceIntervalEntity()
        {
        }

        #region Properties

        /// <summary>
        /// SQLite assigns the key on insert, so it is left unset when a row is built.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public override int Id { get; set; }

        public string ApplianceName { get; set; }

        public DateTime IntervalBegin { get; set; }

        public DateTime IntervalEnd { get; set; }

        public DateTime Timestamp { get; set; }

        public double Value { get; set; }

        #endregion
    }
}

/*
 * Shared shape of one sensor reading: sensor id, value, unit and room as text, plus a timestamp.
 * Subclasses change only which table stores it.
 */
using System;

namespace Telnorex.DataAccess.Databases.Entities
{
    public class InstantaneousEntity : EntityBase
    {
        public InstantaneousEntity()
        {
        }

        #region Properties

        public string SensorId { get; set; }

        /// <summary>
        /// Text rather than a number, so it reaches the caller as stored and goes with Unit.
        /// </summary>
        public string Value { get; set; }

        public DateTime Date { get; set; }

        public string Room { get; set; }

        public string Unit { get; set; }

        #endregion
    }

}

/*
 * Monthly consumption row with a display Period that is computed from Date and never stored.
 */
using SQLite.Net.Attributes;

namespace Telnorex.DataAccess.Databases.Entities
{
    public class ConsumptionMonthEntity : ConsumptionEntity
    {
        public ConsumptionMonthEntity()
        {
        }

        [Ignore]
        public string Period
        {
            // Without a format string, Date prints in the current culture's general date and time
            // form.
            get { return this.Date.ToString(); }
        }
    }
}

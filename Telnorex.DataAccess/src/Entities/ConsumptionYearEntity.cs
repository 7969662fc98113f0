/*
 * Yearly consumption row whose unstored Period shows Date as full month name and year.
 */
using SQLite.Net.Attributes;

namespace Telnorex.DataAccess.Databases.Entities
{
    public class ConsumptionYearEntity : ConsumptionEntity
    {
        public ConsumptionYearEntity()
        {
        }

        [Ignore]
        public string Period
        {
            get { return this.Date.ToString("MMMM yyyy"); }
        }
    }
}

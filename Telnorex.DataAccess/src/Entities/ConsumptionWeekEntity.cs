/*
 * Weekly consumption row whose unstored Period shows Date as weekday name, month name and year.
 */
using SQLite.Net.Attributes;

namespace Telnorex.DataAccess.Databases.Entities
{
    public class ConsumptionWeekEntity : ConsumptionEntity
    {
        public ConsumptionWeekEntity()
        {
        }

        [Ignore]
        public string Period => this.Date.ToString("dddd MMMM yyyy");
    }
}

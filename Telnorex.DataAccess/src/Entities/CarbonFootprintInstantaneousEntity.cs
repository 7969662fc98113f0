/*
 * Gives carbon footprint readings their own entity type and therefore their own table.
 */
namespace Telnorex.DataAccess.Databases.Entities
{
    public class CarbonFootprintInstantaneousEntity : InstantaneousEntity
    {
        public CarbonFootprintInstantaneousEntity()
        {
        }
    }
}

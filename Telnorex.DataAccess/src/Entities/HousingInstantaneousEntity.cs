/*
 * Gives housing readings their own entity type and therefore their own table.
 */
namespace Telnorex.DataAccess.Databases.Entities
{
    public class HousingInstantaneousEntity : InstantaneousEntity
    {
        public HousingInstantaneousEntity()
        {
        }
    }
}

/*
 * Minimal stored entity holding just a name beside the inherited Id.
 */
using SQLite.Net.Attributes;

namespace Telnorex.DataAccess.Databases.Entities
{
    public class SourceEntity : EntityBase
    {
        public SourceEntity()
        {
        }

        #region Properties

        public string Name { get; set; }

        #endregion
    }
}

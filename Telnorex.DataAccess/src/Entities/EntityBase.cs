/*
 * Common base for stored entities, giving DatabaseAccess's type constraint an integer Id.
 */
using SQLite.Net.Attributes;

namespace Telnorex.DataAccess.Databases.Entities
{
    public class EntityBase
    {
        #region Properties

        /// <summary>
        /// Virtual, so a subclass can override it and mark it as primary key.
        /// </summary>
        public virtual int Id { get; set; }

        #endregion
    }
}

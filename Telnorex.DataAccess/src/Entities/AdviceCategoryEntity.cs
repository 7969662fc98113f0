/*
 * Stores an advice category as a SQLite row keyed by Id, with its advices linked one-to-many.
 */
using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;

namespace Telnorex.DataAccess.Databases.Entities
{
    public class AdviceCategoryEntity : EntityBase
    {
        public AdviceCategoryEntity()
        {
        }

        #region Properties

        [PrimaryKey]
        public override int Id { get; set; }

        public string CategoryName { get; set; }

        /// <summary>
        /// Matched through AdviceEntity's IdCategory key and AdviceCategory back-reference, so the
        /// WithChildren reads and inserts carry the advices along.
        /// </summary>
        [OneToMany("IdCategory", "AdviceCategory", CascadeOperations = CascadeOperation.All)]
        public List<AdviceEntity> Advices { get; set; }

        #endregion
    }
}

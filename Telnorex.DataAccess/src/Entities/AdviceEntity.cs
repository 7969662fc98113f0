using SQLite.Net.Attributes;
using SQLiteNetExtensions.Attributes;

namespace Telnorex.DataAccess.Databases.Entities
{
    /// <summary>
    /// Advice, keyed by the id the server gives it. It belongs to the category whose id is in
    /// IdCategory, and is stored with it through the category's Advices list.
    /// </summary>
    public class AdviceEntity : EntityBase
    {
        public AdviceEntity()
        {
        }

        #region Properties

        [PrimaryKey]
        public override int Id { get; set; }

        [ForeignKey(typeof(AdviceCategoryEntity))]
        public int IdCategory { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string Type { get; set; }

        public string Duration { get; set; }

        public string ThumbnailUrl { get; set; }

        public string Url { get; set; }

        #endregion
    }
}

namespace Telnorex.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// One advice, as the server sends it and as the screens show it.
    /// </summary>
    public class Advice
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ThumbnailUrl { get; set; }
        public string Url { get; set; }

        /// <summary>
        /// "video" for a video advice.
        /// </summary>
        public string Type { get; set; }
        public string Duration { get; set; }
    }

    public class AdviceCategory
    {
        /// <summary>
        /// Starts with the digit that gives the category its id.
        /// </summary>
        public string CategoryName { get; set; }
        public List<Advice> Advices { get; set; }
    }

    /// <summary>
    /// Advice answer of the server.
    /// </summary>
    public class AdviceRootObject
    {
        public List<AdviceCategory> AdviceCategories { get; set; }
    }
}

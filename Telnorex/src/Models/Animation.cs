// In the root namespace rather than Telnorex.Models, so that it does not clash with
// Xamarin.Forms.Animation where both namespaces are imported.
namespace Telnorex
{
    /// <summary>
    /// A mascot clip listed by the server; the file name is the last segment of Path.
    /// </summary>
    public class Animation
    {
        public string Path { get; set; }

        /// <summary>
        /// "Introduction", "Par défaut" or "Transition".
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Names the pose ("queue" or "pattes") that the playlists are built from.
        /// </summary>
        public string Title { get; set; }
    }
}

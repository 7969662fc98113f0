using Plugin.MediaManager.Abstractions.Enums;
using Plugin.MediaManager.Forms;
using Xamarin.Forms;

namespace Telnorex.Views
{
    /// <summary>
    /// Full page that plays the video at the given address while it is shown.
    /// </summary>
    public class VideoPlayerPage : ContentPage
    {
        public VideoPlayerPage(string url)
        {
            BackgroundColor = Color.Black;
            Content = new VideoView
            {
                AspectMode = VideoAspectMode.AspectFit,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = url
            };
        }
    }
}

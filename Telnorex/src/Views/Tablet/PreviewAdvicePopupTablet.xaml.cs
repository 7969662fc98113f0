/*
 * Sizes a tablet popup's video player and its thumbnail to the same 16:9 box, one third of the
 * main page's height, and hides the thumbnail once playback starts.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviewAdvicePopupTablet
    {
        public PreviewAdvicePopupTablet()
        {
            InitializeComponent();
            // Computed once at construction from the main page, so later resizes don't change it;
            // a 900-high page gives 300 high and about 533 wide.
            var videoHeight = Application.Current.MainPage.Height/3;
            var ratio = 16.0 / 9.0;
            var videoWidth = videoHeight * ratio;
            VideoPlayer.HeightRequest = videoHeight;
            VideoPlayer.WidthRequest = videoWidth;

            Thumbnail.HeightRequest = videoHeight;
            Thumbnail.WidthRequest = videoWidth;

            // Handler is attached to the shared media manager, so any player reaching Playing
            // hides this thumbnail; it is detached when the popup closes (OnDisappearing).
            _statusChanged = (sender, args) =>
            {
                if (args.Status == Plugin.MediaManager.Abstractions.Enums.MediaPlayerStatus.Playing)
                    Thumbnail.IsVisible = false;
            };
            Plugin.MediaManager.CrossMediaManager.Current.StatusChanged += _statusChanged;
        }

        /// <summary>
        /// Kept in a field because unsubscribing needs this same delegate instance; a fresh lambda
        /// would not be removed.
        /// </summary>
        private readonly Plugin.MediaManager.Abstractions.StatusChangedEventHandler _statusChanged;

        public override void OnDisappearing()
        {
            Plugin.MediaManager.CrossMediaManager.Current.StatusChanged -= _statusChanged;
        }
    }
}

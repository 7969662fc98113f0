/*
 * Hides the popup's thumbnail once the shared media player reports Playing, by attaching a handler
 * to CrossMediaManager.Current in the constructor and detaching that same handler in
 * OnDisappearing.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telnorex.Views.Shared;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;
using Plugin.MediaManager.Abstractions.Enums;

namespace Telnorex.Views.Caldabex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class PreviewAdvicePopupCaldabex : PreviewAdvicePopupShared
    {
        public PreviewAdvicePopupCaldabex()
        {
            InitializeComponent();

            // Subscribes to the shared CrossMediaManager.Current, so status changes from any
            // playback reach this popup until it closes (OnDisappearing).
            _statusChanged = (sender, args) =>
            {
                // Other statuses leave visibility unchanged, so the thumbnail stays hidden after
                // pausing or stopping.
                if (args.Status == MediaPlayerStatus.Playing)
                    Thumbnail.IsVisible = false;
            };
            CrossMediaManager.Current.StatusChanged += _statusChanged;
        }

        /// <summary>
        /// Kept as a field because removal needs this same delegate instance; a fresh lambda would
        /// not match.
        /// </summary>
        private readonly StatusChangedEventHandler _statusChanged;

        public override void OnDisappearing()
        {
            CrossMediaManager.Current.StatusChanged -= _statusChanged;
        }
    }
}

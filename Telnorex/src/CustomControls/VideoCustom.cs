using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Telnorex.CustomControls
{
    /// <summary>
    /// Plays a playlist of local video files, drawn by the platform renderer. The renderer loops
    /// the playlist and reports the end of each clip through OnFinishedPlaying.
    /// </summary>
    public class VideoCustom : View
    {
        public static readonly BindableProperty VideoSourceProperty =
            BindableProperty.Create(nameof(VideoSource), typeof(ObservableCollection<string>), typeof(VideoCustom),
                defaultValueCreator: bindable => new ObservableCollection<string>());

        /// <summary>
        /// Paths of the clips to play in order; empty until a playlist is set. Setting a new
        /// playlist restarts playback at its first clip.
        /// </summary>
        public ObservableCollection<string> VideoSource
        {
            get => (ObservableCollection<string>)GetValue(VideoSourceProperty);
            set => SetValue(VideoSourceProperty, value);
        }

        /// <summary>
        /// Raised each time a clip ends.
        /// </summary>
        public event EventHandler FinishedPlaying;

        /// <summary>
        /// The renderer releases its player when this is raised.
        /// </summary>
        public event EventHandler RemoveVideoEventHandler;

        public void OnFinishedPlaying()
        {
            FinishedPlaying?.Invoke(this, EventArgs.Empty);
        }

        public void RemoveVideo()
        {
            RemoveVideoEventHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}

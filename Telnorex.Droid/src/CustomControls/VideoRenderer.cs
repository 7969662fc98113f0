/*
 * Plays a queue of local video files in a Forms VideoCustom view and starts again from the first
 * file after the last one ends. The native control is a FrameLayout. It holds the video surface,
 * which is a TextureView, or a VideoView's SurfaceHolder on devices older than Ice Cream Sandwich,
 * with a placeholder view on top that is hidden once frames render. Setting VideoSource replaces
 * the queue and starts at index zero, and each completion advances the shared _videoIndex and
 * calls PlayVideo again. The MediaPlayer is built on first access to VideoPlayer and freed by
 * RemoveVideo when the surface goes or the element raises RemoveVideoEventHandler. It is then
 * rebuilt on the next access, using the surface kept in _surface.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Telnorex.CustomControls;
using Telnorex.DataAccess.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(VideoCustom), typeof(Telnorex.Droid.CustomControls.VideoRenderer))]

namespace Telnorex.Droid.CustomControls
{
    public class VideoRenderer : ViewRenderer<VideoCustom, FrameLayout>, TextureView.ISurfaceTextureListener,
        ISurfaceHolderCallback
    {
        /// <summary>
        /// Looked up again on every PlayVideo call.
        /// </summary>
        private ILogService _logService;
        private bool _isCompletionSubscribed;
        /// <summary>
        /// Created lazily, with the handler that moves on through the queue when a clip ends,
        /// whatever sources the element has at creation time.
        /// </summary>
        internal MediaPlayer VideoPlayer
        {
            get
            {
                if (_videoPlayer == null)
                {
                    _videoPlayer = new MediaPlayer();

                    // A player made after RemoveVideo draws on the surface the view already has.
                    if (_surface != null)
                    {
                        _videoPlayer.SetSurface(_surface);
                    }

                    // For a queue of 3, when the clip at index 2 ends, the index becomes 3, which
                    // equals the length, so it wraps to 0. With no queue the comparison is never
                    // true, but PlayVideo then finds no file to play.
                    _videoPlayer.Completion += (o, eventArgs) =>
                    {
                        Element.OnFinishedPlaying();
                        _videoIndex++;

                        if (_videoIndex == _queue?.Length)
                        {
                            _videoIndex = 0;
                        }

                        PlayVideo();
                    };

                    // Each time the player reports a video size, the picture is refitted to the
                    // view.
                    _videoPlayer.VideoSizeChanged += (sender, args) =>
                    AdjustTextureViewAspect(args.Width, args.Height);

                    // Subscribed again each time a player is created, once the earlier
                    // subscription is removed, so the element holds one handler.
                    Element.RemoveVideoEventHandler -= Element_RemoveVideo;
                    Element.RemoveVideoEventHandler += Element_RemoveVideo;

                    // The placeholder stays over the video until the first frame is actually
                    // drawn.
                    _videoPlayer.Info += (sender, args) => { if (args.What == MediaInfo.VideoRenderingStart) _placeholder.Visibility = ViewStates.Gone; };
                  

                  // Raised once PrepareAsync in PlayVideo finishes: the video view is made
                  // visible, playback starts and the position goes back to the start.
                  _videoPlayer.Prepared += (sender, args) =>
                    {
                        _mainVideoView.Visibility = ViewStates.Visible;

                        _videoPlayer.Start();
                        _videoPlayer.SeekTo(0);
                    };
                }

                return _videoPlayer;
            }
        }

        private FrameLayout _mainFrameLayout;

        private AView _mainVideoView;

        private AView _placeholder;

        /// <summary>
        /// File paths copied from VideoSource; PlayVideo reads the entry at _videoIndex.
        /// </summary>
        private string[] _queue;

        private int _videoIndex;

        private MediaPlayer _videoPlayer;

        /// <summary>
        /// Kept so that a player created after RemoveVideo can be attached to the existing
        /// TextureView surface.
        /// </summary>
        private Surface _surface;

        protected override void OnElementChanged(ElementChangedEventArgs<VideoCustom> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                _mainFrameLayout = new FrameLayout(Context);

                _placeholder = new AView(Context)
                {
                    Background = new ColorDrawable(Xamarin.Forms.Color.Transparent.ToAndroid()),
                    LayoutParameters = new ViewGroup.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.MatchParent),
                };

                // Older devices draw through a VideoView's SurfaceHolder, and newer ones through a
                // TextureView, which can be scaled with a matrix.
                if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.IceCreamSandwich)
                {
                    var videoView = new VideoView(Context)
                    {
                        Background = new ColorDrawable(Xamarin.Forms.Color.Transparent.ToAndroid()),
                        Visibility = ViewStates.Gone,
                        LayoutParameters = new ViewGroup.LayoutParams(
                            ViewGroup.LayoutParams.MatchParent,
                            ViewGroup.LayoutParams.MatchParent)
                    };

                    var holder = videoView.Holder;
                    // Platforms before Honeycomb need a push-buffer surface for media playback.
                    if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.Honeycomb)
                    {
                        holder.SetType(SurfaceType.PushBuffers);
                    }

                    // Routes SurfaceCreated and SurfaceDestroyed on this renderer to the player.
                    holder.AddCallback(this);

                    _mainVideoView = videoView;
                }
                else
                {
                    var textureView = new TextureView(Context)
                    {
                        Visibility = ViewStates.Gone,
                        LayoutParameters = new ViewGroup.LayoutParams(
                       ViewGroup.LayoutParams.MatchParent,
                       ViewGroup.LayoutParams.MatchParent),
                        SurfaceTextureListener = this
                    };

                    _mainVideoView = textureView;
                }

                _mainFrameLayout.AddView(_mainVideoView);
                // Added after the video view so that it is drawn on top of it.
                _mainFrameLayout.AddView(_placeholder);
                SetNativeControl(_mainFrameLayout);
            }

            // Runs again each time the element changes: the old element's handlers are removed and
            // the new element, if any, is followed.
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= NewElement_PropertyChanged;
                e.OldElement.RemoveVideoEventHandler -= Element_RemoveVideo;
            }

            if (e.NewElement != null)
            {
                e.NewElement.PropertyChanged += NewElement_PropertyChanged;
            }

            if ((e.OldElement != null) && (_videoPlayer != null) && _isCompletionSubscribed)
            {
                _isCompletionSubscribed = false;   
            }

            if (e.NewElement != null && _videoPlayer != null && !_isCompletionSubscribed)
            {
                _isCompletionSubscribed = true;
            }
        }

        private void NewElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var videoPlayerElement = sender as VideoCustom;

            // Only a change to VideoSource with a non-empty list restarts playback; a null or
            // empty list leaves the current queue playing.
            if (videoPlayerElement != null && e.PropertyName == VideoCustom.VideoSourceProperty.PropertyName 
                && videoPlayerElement.VideoSource != null && videoPlayerElement.VideoSource.Count > 0)
            {
                var list = videoPlayerElement.VideoSource.ToList();
                _videoIndex = 0;
                _queue = list.ToArray();
                PlayVideo();
            }
        }

        private void Element_RemoveVideo(object sender, EventArgs e) => RemoveVideo();

        /// <summary>
        /// Shows the placeholder and frees the native player; setting the field to null makes the
        /// next access to VideoPlayer build a fresh player.
        /// </summary>
        private void RemoveVideo()
        {
            _placeholder.Visibility = ViewStates.Visible;
            _videoPlayer?.Release();
            _videoPlayer = null;
        }

        private void PlayVideo()
        {
            // Stays empty when there is no queue, so File.Exists fails and nothing plays.
            var playName = string.Empty;
            _logService = DependencyService.Get<ILogService>();

            try
            {
                if (_queue != null)
                {
                    // An index past the end of the queue throws here, and the exception is only
                    // logged.
                    playName = _queue[_videoIndex];

                }

                if (File.Exists(playName))
                {
                    // Reset returns the player to its idle state, the only state in which
                    // SetDataSource is accepted.
                    VideoPlayer.Stop();
                    VideoPlayer.Reset();
                    VideoPlayer.SetDataSource(playName);
                    // Playback begins in the Prepared handler, not here.
                    VideoPlayer.PrepareAsync();
                }
            }
            catch (Exception e)
            {
                _logService.WriteLog($"VideoRender.PlayVideo() : {e}");
            }

        }

        /// <summary>
        /// Scales the TextureView contents to cover the whole control, keeping the video's aspect
        /// ratio, centring it and cropping the overflow. For a 1000x500 control and a 1920x1080
        /// video, vH is 0.5625 and the height needed at full width is 562, which is at least 500,
        /// so the result is 1000x562 with yoff -31. For a 500x1000 control the same video needs
        /// only 281 at full width, so the height stays 1000, the width becomes 1777 and xoff is
        /// -638.
        /// </summary>
        private void AdjustTextureViewAspect(int videoWidth, int videoHeight)
        {
            if (!(_mainVideoView is TextureView))
            {
                return;
            }

            if (Control == null)
            {
                return;
            }

            // The size is not known yet, or the file has no picture: there is nothing to fit.
            if (videoWidth == 0 || videoHeight == 0)
            {
                return;
            }

            var renderer = Control;
            var textureView = _mainVideoView as TextureView;

            var pW = renderer.Width;
            var pH = renderer.Height;

            // The ratio of height to width, which converts a width into the matching height.
            var vH = (double)videoHeight / videoWidth;

            int newWidth;
            int newHeight;

            if (pH <= (int)(pW * vH))
            {
                newWidth = pW;
                newHeight = (int)(pW * vH);
            }
            else
            {
                newWidth = (int)(pH / vH);
                newHeight = pH;
            }

            var xoff = (pW - newWidth) / 2;
            var yoff = (pH - newHeight) / 2;

            var txform = new Matrix();
            textureView.GetTransform(txform);
            // A TextureView stretches its content to its own bounds, so the scale is the target
            // size divided by the control size; SetScale replaces whatever transform was read
            // back.
            txform.SetScale((float)newWidth / pW, (float)newHeight / pH);
            txform.PostTranslate(xoff, yoff);
            textureView.SetTransform(txform);
        }

        public void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height)
        {
            // Reading VideoPlayer creates the player if needed, and the stored surface lets later
            // players reuse it.
            _surface = new Surface(surface);
            VideoPlayer.SetSurface(_surface);
        }

        public bool OnSurfaceTextureDestroyed(SurfaceTexture surface)
        {
            // Cleared before RemoveVideo so that a later player is not attached to a destroyed
            // surface.
            _surface = null;
            RemoveVideo();
            return false;
        }

        public void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height) { }

        public void OnSurfaceTextureUpdated(SurfaceTexture surface) { }

        public void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height) { }

        /// <summary>
        /// On the VideoView path the player draws through the holder instead of a Surface.
        /// </summary>
        public void SurfaceCreated(ISurfaceHolder holder)
        {
            VideoPlayer.SetDisplay(holder);
        }

        public void SurfaceDestroyed(ISurfaceHolder holder)
        {
            RemoveVideo();
        }
    }
}

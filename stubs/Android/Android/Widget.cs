// Stand-in for Android.Widget (Mono.Android): FrameLayout and VideoView (whose surface holder tells its callbacks when the surface exists).
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Views;

namespace Android.Widget
{
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }
    }

    /// <summary>
    /// In this stub VideoView derives from View, whereas Android's VideoView extends SurfaceView.
    /// </summary>
    public class VideoView : View
    {
        private readonly SurfaceHolder _holder = new SurfaceHolder();

        public VideoView(Context context)
            : base(context)
        {
        }

        public ISurfaceHolder Holder => _holder;

        /// <summary>
        /// The media player drawing here, if any.
        /// </summary>
        public MediaPlayer Player => _holder.Player;

        protected override void OnAttachedToWindow()
        {
            foreach (var callback in _holder.Callbacks.ToArray())
            {
                callback.SurfaceCreated(_holder);
                callback.SurfaceChanged(_holder, Format.Rgba8888, Width, Height);
            }
        }

        protected override void OnDetachedFromWindow()
        {
            foreach (var callback in _holder.Callbacks.ToArray())
                callback.SurfaceDestroyed(_holder);
        }

        internal class SurfaceHolder : ISurfaceHolder
        {
            internal List<ISurfaceHolderCallback> Callbacks { get; } = new List<ISurfaceHolderCallback>();

            internal MediaPlayer Player { get; set; }

            internal SurfaceType Type { get; private set; }

            public void SetType(SurfaceType type) => Type = type;

            public void AddCallback(ISurfaceHolderCallback callback) => Callbacks.Add(callback);
        }
    }
}

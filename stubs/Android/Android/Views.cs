// Stand-in for Android.Views (Mono.Android): views with size and visibility, texture and surface views' surfaces, the window and its insets (display cutout).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Runtime;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    /// <summary>
    /// A view: its context, size in pixels, visibility and background. The window attaches it when
    /// it goes on screen and detaches it when it leaves.
    /// </summary>
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Drawable Background { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public ViewStates Visibility { get; set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public ViewGroup Parent { get; internal set; }

        public bool IsAttachedToWindow { get; private set; }

        public WindowInsets RootWindowInsets => IsAttachedToWindow || this is DecorView ? new WindowInsets() : null;

        /// <summary>
        /// Sets the size; children that fill their parent follow.
        /// </summary>
        public virtual void Layout(int width, int height)
        {
            Width = width;
            Height = height;
        }

        internal void DispatchAttachedToWindow()
        {
            if (IsAttachedToWindow)
                return;
            IsAttachedToWindow = true;
            OnAttachedToWindow();
        }

        internal void DispatchDetachedFromWindow()
        {
            if (!IsAttachedToWindow)
                return;
            IsAttachedToWindow = false;
            OnDetachedFromWindow();
        }

        protected virtual void OnAttachedToWindow()
        {
        }

        protected virtual void OnDetachedFromWindow()
        {
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context)
            : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            _children.Add(child);
            child.Parent = this;
            if (IsAttachedToWindow)
                child.DispatchAttachedToWindow();
            if (child.LayoutParameters?.Width == LayoutParams.MatchParent)
                child.Layout(Width, Height);
        }

        public override void Layout(int width, int height)
        {
            base.Layout(width, height);
            foreach (var child in _children)
            {
                if (child.LayoutParameters == null || child.LayoutParameters.Width == LayoutParams.MatchParent)
                    child.Layout(width, height);
            }
        }

        protected override void OnAttachedToWindow()
        {
            foreach (var child in _children)
                child.DispatchAttachedToWindow();
        }

        protected override void OnDetachedFromWindow()
        {
            foreach (var child in _children)
                child.DispatchDetachedFromWindow();
        }

        public class LayoutParams
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public class DecorView : ViewGroup
    {
        internal DecorView()
            : base(null)
        {
        }
    }

    /// <summary>
    /// The activity's window; the device says whether the screen has a cutout (notch).
    /// </summary>
    public class Window
    {
        internal static bool HasNotch { get; set; }

        public View DecorView { get; } = new DecorView();
    }

    public class WindowInsets
    {
        public DisplayCutout DisplayCutout => Window.HasNotch ? new DisplayCutout() : null;
    }

    public class DisplayCutout
    {
    }

    /// <summary>
    /// Draws a media player's frames; the player that set it is kept so that the screen can tell
    /// what it shows.
    /// </summary>
    public class Surface
    {
        public Surface(SurfaceTexture surfaceTexture)
        {
            SurfaceTexture = surfaceTexture;
        }

        internal SurfaceTexture SurfaceTexture { get; }
    }

    /// <summary>
    /// A view whose content comes from a SurfaceTexture. Its listener hears when the texture becomes
    /// available (on attaching to the window) and when it is destroyed (on detaching).
    /// </summary>
    public class TextureView : View
    {
        private Matrix _transform = new Matrix();
        private SurfaceTexture _surfaceTexture;

        public TextureView(Context context)
            : base(context)
        {
        }

        public ISurfaceTextureListener SurfaceTextureListener { get; set; }

        /// <summary>
        /// The media player drawing here, if any.
        /// </summary>
        public MediaPlayer Player => _surfaceTexture?.Player;

        public Matrix GetTransform(Matrix transform)
        {
            transform.Set(_transform);
            return transform;
        }

        public void SetTransform(Matrix transform)
        {
            _transform = new Matrix();
            _transform.Set(transform);
        }

        protected override void OnAttachedToWindow()
        {
            _surfaceTexture = new SurfaceTexture(0);
            SurfaceTextureListener?.OnSurfaceTextureAvailable(_surfaceTexture, Width, Height);
        }

        protected override void OnDetachedFromWindow()
        {
            var texture = _surfaceTexture;
            if (SurfaceTextureListener?.OnSurfaceTextureDestroyed(texture) != false)
                _surfaceTexture = null;
        }

        public interface ISurfaceTextureListener
        {
            void OnSurfaceTextureAvailable(SurfaceTexture surface, int width, int height);

            bool OnSurfaceTextureDestroyed(SurfaceTexture surface);

            void OnSurfaceTextureSizeChanged(SurfaceTexture surface, int width, int height);

            void OnSurfaceTextureUpdated(SurfaceTexture surface);
        }
    }

    public enum SurfaceType
    {
        Normal = 0,
        PushBuffers = 3,
    }

    public interface ISurfaceHolder
    {
        void SetType([GeneratedEnum] SurfaceType type);

        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, [GeneratedEnum] Format format, int width, int height);

        void SurfaceCreated(ISurfaceHolder holder);

        void SurfaceDestroyed(ISurfaceHolder holder);
    }
}

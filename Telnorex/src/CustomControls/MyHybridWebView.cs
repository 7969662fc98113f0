using System;
using Xamarin.Forms;

namespace Telnorex.CustomControls
{
    /// <summary>
    /// Web view drawn by the platform renderer. It shows either the HTML held by Uri (read when the
    /// renderer is attached, and reloaded when Uri changes) or the HTML handed to LoadContent. A
    /// page's script calls invokeCSharpAction(data), which reaches InvokeAction and the registered
    /// action.
    /// </summary>
    public class MyHybridWebView : View
    {
        private Action<string> _action;

        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(MyHybridWebView), default(string),
                propertyChanged: (bindable, oldValue, newValue) => ((MyHybridWebView)bindable).LoadContent((string)newValue));

        /// <summary>
        /// HTML content to show (the renderer loads it with the app's assets as base).
        /// </summary>
        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        /// <summary>
        /// Raised to ask the renderer to load new content.
        /// </summary>
        public event EventHandler<LoadContentEventArgs> LoadContentRequested;

        public void LoadContent(string content)
        {
            LoadContent(content, null);
        }

        /// <summary>
        /// A null base URI makes the renderer resolve relative links against the app's assets.
        /// </summary>
        public void LoadContent(string content, string baseUri)
        {
            LoadContentRequested?.Invoke(this, new LoadContentEventArgs { Content = content, BaseUri = baseUri });
        }

        /// <summary>
        /// The action run with the data a page's script sends; a later call replaces it.
        /// </summary>
        public void RegisterAction(Action<string> callback)
        {
            _action = callback;
        }

        public void Cleanup()
        {
            _action = null;
        }

        /// <summary>
        /// Called by the renderer's JavaScript bridge; does nothing without an action or data.
        /// </summary>
        public void InvokeAction(string data)
        {
            if (_action == null || data == null)
            {
                return;
            }

            _action.Invoke(data);
        }

        public class LoadContentEventArgs : EventArgs
        {
            public string Content { get; set; }

            public string BaseUri { get; set; }
        }
    }
}

// Stand-in for the Plugin.MediaManager.Forms package, which no registry serves: a video view that plays its source through the shared media manager while its page is shown and it is visible.
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Xamarin.Forms;

namespace Plugin.MediaManager.Forms
{
    /// <summary>
    /// Plays Source once its page has appeared, if visible; hiding it, clearing the source or the
    /// page disappearing stops what it started.
    /// </summary>
    public class VideoView : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(object), typeof(VideoView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((VideoView)bindable).UpdatePlayback());

        public static readonly BindableProperty AspectModeProperty =
            BindableProperty.Create(nameof(AspectMode), typeof(VideoAspectMode), typeof(VideoView), VideoAspectMode.AspectFit);

        private Page _page;
        private bool _pageShown;
        private string _playing;

        public object Source
        {
            get { return GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public VideoAspectMode AspectMode
        {
            get { return (VideoAspectMode)GetValue(AspectModeProperty); }
            set { SetValue(AspectModeProperty, value); }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            UpdatePlayback();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsVisibleProperty.PropertyName)
                UpdatePlayback();
        }

        /// <summary>
        /// Finds the page holding this view (the tree may be complete only once bindings apply) and
        /// follows its appearing and disappearing.
        /// </summary>
        private void FindPage()
        {
            if (_page != null)
                return;
            Element element = Parent;
            while (element != null && !(element is Page))
                element = element.Parent;
            _page = element as Page;
            if (_page == null)
                return;
            _page.Appearing += (sender, args) =>
            {
                _pageShown = true;
                UpdatePlayback();
            };
            _page.Disappearing += (sender, args) =>
            {
                _pageShown = false;
                UpdatePlayback();
            };
        }

        private void UpdatePlayback()
        {
            FindPage();
            var source = Source?.ToString();
            if (!_pageShown || !IsVisible || string.IsNullOrEmpty(source))
                source = null;
            if (source == _playing)
                return;
            var manager = CrossMediaManager.Current;
            if (source == null)
            {
                if (manager.CurrentSource == _playing)
                    manager.Stop();
            }
            else
            {
                manager.Play(source);
            }
            _playing = source;
        }
    }
}

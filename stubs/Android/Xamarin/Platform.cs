// Stand-in for Xamarin.Forms.Platform.Android: the activity that loads the Forms application, the headless platform that lays out the pages on screen and creates the [ExportRenderer] renderers of their elements, ViewRenderer, PlatformEffect and ToAndroid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsApplicationActivity : Activity
    {
        public Application Application { get; private set; }

        protected void LoadApplication(Application application)
        {
            Application = application ?? throw new ArgumentNullException(nameof(application));
            Platform.Load(this, application);
            application.SendStart();
        }

        public override void OnBackPressed()
        {
            if (Application?.MainPage != null && Application.MainPage.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            (Device.Info as HeadlessDeviceInfo)?.Refresh();
            Platform.Current?.Refresh();
        }
    }

    public class FormsAppCompatActivity : FormsApplicationActivity
    {
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; }

        public TElement OldElement { get; }
    }

    /// <summary>
    /// The renderer of a Forms view: an Android view group holding the native control, sized like
    /// the element (in pixels), told of the element's changes.
    /// </summary>
    public abstract class ViewRenderer<TView, TNativeView> : ViewGroup, IVisualElementRenderer, IEffectControlProvider
        where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context)
            : base(context)
        {
        }

        [Obsolete("This constructor is obsolete as of version 2.5. Please use ViewRenderer(Context) instead.")]
        protected ViewRenderer()
            : this(Forms.Context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChangedInternal;
            Element = (TView)element;
            if (Element != null)
                Element.PropertyChanged += OnElementPropertyChangedInternal;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
            if (Element != null)
            {
                UpdateSize();
                Element.EffectControlProvider = this;
            }
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
            control.Layout(Width, Height);
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            var platformEffect = effect as PlatformEffect;
            if (effect is RoutingEffect)
                platformEffect = typeof(RoutingEffect).GetProperty("Inner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(effect) as PlatformEffect;
            platformEffect?.SetContainer(this);
            platformEffect?.SetControl(Control);
        }

        private void OnElementPropertyChangedInternal(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.WidthProperty.PropertyName || e.PropertyName == VisualElement.HeightProperty.PropertyName)
                UpdateSize();
            OnElementPropertyChanged(sender, e);
        }

        private void UpdateSize()
        {
            var density = Context?.Resources.DisplayMetrics.Density ?? 1;
            Layout((int)(Math.Max(0, Element.Width) * density), (int)(Math.Max(0, Element.Height) * density));
        }
    }

    public abstract class PlatformEffect : PlatformEffect<ViewGroup, AView>
    {
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return new global::Android.Graphics.Color((int)(255 * self.R), (int)(255 * self.G), (int)(255 * self.B), (int)(255 * self.A));
        }
    }

    /// <summary>
    /// The screen of the headless device. Whenever the main looper goes idle it lays out the pages
    /// on screen (the application's main page and the page it shows, its modal pages and the
    /// popups) to the display size, makes pages that came on screen appear and those that left it
    /// disappear, and creates once the renderer of each element on those
    /// pages whose type has an [ExportRenderer], attaching its native view to the window; renderers
    /// of elements that left the screen are detached.
    /// </summary>
    public class Platform
    {
        private readonly Activity _activity;
        private readonly Application _application;
        private readonly Dictionary<VisualElement, IVisualElementRenderer> _renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        private readonly Dictionary<Page, Rectangle> _laidOut = new Dictionary<Page, Rectangle>();
        private List<Page> _shownPages = new List<Page>();

        private Platform(Activity activity, Application application)
        {
            _activity = activity;
            _application = application;
        }

        public static Platform Current { get; private set; }

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            var platform = Current;
            if (platform == null || element == null)
                return null;
            platform._renderers.TryGetValue(element, out var renderer);
            return renderer;
        }

        /// <summary>
        /// The pages on screen, bottom first: the main page, the modal pages, then the popups.
        /// </summary>
        public IReadOnlyList<Page> GetScreenPages()
        {
            var pages = new List<Page>();
            if (_application.MainPage == null)
                return pages;
            pages.Add(_application.MainPage);
            pages.AddRange(_application.MainPage.Navigation.ModalStack);
            pages.AddRange(GetPopups());
            return pages;
        }

        internal static void Load(Activity activity, Application application)
        {
            var first = Current == null;
            Current = new Platform(activity, application);
            if (first)
                Looper.MainLooper.AddIdleHandler(() => Current?.Refresh());
            Looper.MainLooper.Post(() => { });
        }

        /// <summary>
        /// Lays out, shows and renders what is on screen now.
        /// </summary>
        public void Refresh()
        {
            var metrics = _activity.Resources.DisplayMetrics;
            var bounds = new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
            var roots = GetScreenPages();

            var shown = new List<Page>();
            foreach (var root in roots)
                LayOut(root, bounds, shown);
            foreach (var gone in _laidOut.Keys.Except(shown).ToList())
                _laidOut.Remove(gone);

            Render(roots);

            // Pages that left the screen disappear, then pages that came on it appear (popups
            // appear and disappear through their own navigation).
            var popups = roots.Where(IsPopup).ToList();
            shown = shown.Where(p => !popups.Contains(p)).ToList();
            foreach (var page in Enumerable.Reverse(_shownPages).Where(p => !shown.Contains(p)).ToList())
                ((IPageController)page).SendDisappearing();
            var appearing = shown.Where(p => !_shownPages.Contains(p)).ToList();
            _shownPages = shown;
            foreach (var page in appearing)
                ((IPageController)page).SendAppearing();
        }

        /// <summary>
        /// Gives the page the area and goes down to the page it shows: the current page of a
        /// navigation page (below its 56 dp bar when shown), of a tabbed page, or a flyout's detail.
        /// </summary>
        private void LayOut(Page page, Rectangle area, List<Page> shown)
        {
            shown.Add(page);
            if (!_laidOut.TryGetValue(page, out var laidOut) || laidOut != area)
            {
                _laidOut[page] = area;
                page.Layout(area);
            }

            switch (page)
            {
                case NavigationPage navigation when navigation.CurrentPage != null:
                    var bar = NavigationPage.GetHasNavigationBar(navigation.CurrentPage) ? 56 : 0;
                    LayOut(navigation.CurrentPage, new Rectangle(0, bar, area.Width, area.Height - bar), shown);
                    break;
                case TabbedPage tabbed when tabbed.CurrentPage != null:
                    LayOut(tabbed.CurrentPage, new Rectangle(0, 48, area.Width, area.Height - 48), shown);
                    break;
                case FlyoutPage flyout when flyout.Detail != null:
                    LayOut(flyout.Detail, area, shown);
                    break;
            }
        }

        private void Render(IReadOnlyList<Page> pages)
        {
            var onScreen = new HashSet<VisualElement>();
            foreach (var page in pages)
                Collect(page, onScreen);

            foreach (var element in onScreen)
            {
                if (_renderers.ContainsKey(element))
                    continue;
                var handlerType = Registrar.Registered.GetHandlerType(element.GetType());
                if (handlerType == null || !typeof(IVisualElementRenderer).IsAssignableFrom(handlerType))
                    continue;
                var renderer = (IVisualElementRenderer)Activator.CreateInstance(handlerType);
                _renderers[element] = renderer;
                renderer.SetElement(element);
                renderer.View.DispatchAttachedToWindow();
            }

            foreach (var gone in _renderers.Keys.Where(e => !onScreen.Contains(e)).ToList())
            {
                _renderers[gone].View.DispatchDetachedFromWindow();
                _renderers.Remove(gone);
            }
        }

        private static bool IsPopup(Page page)
        {
            for (var type = page.GetType(); type != null; type = type.BaseType)
            {
                if (type.FullName == "Rg.Plugins.Popup.Pages.PopupPage")
                    return true;
            }
            return false;
        }

        private static void Collect(Element element, HashSet<VisualElement> found)
        {
            if (element is VisualElement visual)
                found.Add(visual);
            foreach (var child in element.LogicalChildren)
                Collect(child, found);
        }

        private static IEnumerable<Page> GetPopups()
        {
            var navigation = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType("Rg.Plugins.Popup.Services.PopupNavigation"))
                .FirstOrDefault(t => t != null);
            var instance = navigation?.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            var stack = instance?.GetType().GetProperty("PopupStack")?.GetValue(instance) as IEnumerable;
            return stack?.OfType<Page>() ?? Enumerable.Empty<Page>();
        }
    }
}

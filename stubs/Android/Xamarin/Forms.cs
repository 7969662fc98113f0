// Stand-in for Xamarin.Forms.Platform.Android's start: Forms.Init puts headless platform services in place (the main looper as UI thread, real timers, named sizes, RuntimePlatform "Android", system styles, renderer lookup through [ExportRenderer]).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// The activity given to Init.
        /// </summary>
        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo(activity);
            var metrics = activity.Resources.DisplayMetrics;
            Device.SetIdiom(Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Screen size in pixels and dp, following the device's display metrics.
    /// </summary>
    internal class HeadlessDeviceInfo : DeviceInfo
    {
        private readonly Context _context;

        public HeadlessDeviceInfo(Context context)
        {
            _context = context;
            Refresh();
        }

        public override Size PixelScreenSize
        {
            get
            {
                var metrics = _context.Resources.DisplayMetrics;
                return new Size(metrics.WidthPixels, metrics.HeightPixels);
            }
        }

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);

        public override double ScalingFactor => _context.Resources.DisplayMetrics.Density;

        internal void Refresh()
        {
            var size = PixelScreenSize;
            // Orientation comes from the pixel sizes in this stub, so a square screen counts as
            // Landscape, whereas Xamarin.Forms on Android reads the orientation from the device
            // configuration.
            CurrentOrientation = size.Width >= size.Height ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
            OnPropertyChanged(nameof(PixelScreenSize));
            OnPropertyChanged(nameof(ScaledScreenSize));
        }
    }

    internal class HeadlessPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        /// <summary>
        /// The theme is always Light in this stub, whereas Xamarin.Forms on Android follows the
        /// system's night mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public Ticker CreateTicker() => new HeadlessTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Android's sizes in sp (Default depends on the control).
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    return typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType) ||
                        typeof(SearchBar).IsAssignableFrom(targetElementType) ? 18 : 14;
                case NamedSize.Micro:
                    return 10;
                case NamedSize.Small:
                    return 14;
                case NamedSize.Medium:
                    return 17;
                case NamedSize.Large:
                    return 22;
                case NamedSize.Body:
                    return 16;
                case NamedSize.Caption:
                    return 12;
                case NamedSize.Header:
                    return 96;
                case NamedSize.Subtitle:
                    return 16;
                case NamedSize.Title:
                    return 24;
                default:
                    throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken).ConfigureAwait(false);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new HeadlessIsolatedStorage();

        /// <summary>
        /// The device has no browser: the address is written out.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[navigateur] " + uri);

        /// <summary>
        /// Each tick is posted to the main looper; the timer goes on while the callback returns true
        /// and while these services are in place (a new Forms.Init is a new app process).
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (Device.PlatformServices != this)
                    timer.Dispose();
                else if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => global::Android.App.ActivityThread.CurrentActivity?.Finish();

        /// <summary>
        /// Size of a control from its text and font size (about 0.55 em per character, 1.2 em per
        /// line), wrapped to the width constraint.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            // Xamarin.Forms measures the control's native view, but this stub only estimates the
            // size; for example, a Label with the 5-character text "Hello" at font size 14 and no
            // width limit asks for 5 × 14 × 0.55 = 38.5 wide by 14 × 1.2 = 16.8 high.
            string text;
            double fontSize;
            double padding = 0;
            double minHeight = 0;
            switch (view)
            {
                case Label label:
                    text = label.FormattedText?.ToString() ?? label.Text;
                    fontSize = label.FontSize;
                    break;
                case Button button:
                    text = button.Text;
                    fontSize = button.FontSize;
                    padding = 16;
                    minHeight = 48;
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    fontSize = entry.FontSize;
                    padding = 8;
                    minHeight = 44;
                    break;
                case Editor editor:
                    text = editor.Text;
                    fontSize = editor.FontSize;
                    padding = 8;
                    minHeight = 44;
                    break;
                case Picker picker:
                    text = picker.SelectedItem?.ToString() ?? picker.Title;
                    fontSize = picker.FontSize;
                    padding = 8;
                    minHeight = 44;
                    break;
                case Switch _:
                    return new SizeRequest(new Size(52, 32));
                case ActivityIndicator _:
                    return new SizeRequest(new Size(48, 48));
                default:
                    return new SizeRequest(new Size(40, 40));
            }

            var lineHeight = fontSize * 1.2;
            var textWidth = (text ?? string.Empty).Length * fontSize * 0.55;
            var width = double.IsInfinity(widthConstraint) ? textWidth : Math.Min(textWidth, Math.Max(0, widthConstraint - 2 * padding));
            var lines = width > 0 ? Math.Max(1, Math.Ceiling(textWidth / width)) : 1;
            return new SizeRequest(new Size(width + 2 * padding, Math.Max(minHeight, lines * lineHeight + padding)),
                new Size(Math.Min(width, fontSize) + 2 * padding, Math.Max(minHeight, lineHeight + padding)));
        }
    }

    /// <summary>
    /// Animation frames every 16 ms, sent on the main looper.
    /// </summary>
    internal class HeadlessTicker : Ticker
    {
        private Timer _timer;

        protected override void EnableTimer()
        {
            _timer?.Dispose();
            // Frames come from a fixed 16 ms thread-pool timer in this stub, whereas Xamarin.Forms
            // on Android drives them from an Android ValueAnimator.
            _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// The Device.Styles the platform provides, with Android's named sizes.
    /// </summary>
    internal class HeadlessSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(NamedSize.Title);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(NamedSize.Subtitle);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(NamedSize.Body);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(NamedSize.Caption);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(NamedSize.Medium);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(NamedSize.Small);
            return resources;
        }

        private static Style LabelStyle(NamedSize size)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(size, typeof(Label)) });
            return style;
        }
    }
}

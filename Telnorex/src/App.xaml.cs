using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telnorex.Commons;
using Telnorex.Views;
using Plugin.Settings;

namespace Telnorex
{
    public partial class App : Application
    {
        public static double DisplayScreenWidth,
                             DisplayScreenHeight,
                             DisplayScaleFactor;

        /// <summary>
        /// Read only once, by SetFontSizes during construction, so changes made after App is
        /// created leave the resources as they were.
        /// </summary>
        public static bool DeviceHasNotch = false,
                           IsCaldabex = false;

        public App()
        {
            // Must run before SetFontSizes: it loads the XAML resources, whose placeholder sizes
            // of 1 would otherwise replace the computed values.
            InitializeComponent();

            SetFontSizes();

            RedirectIfNotLogged();
        }

        private void RedirectIfNotLogged()
        {
            // A missing or empty email or password sends the user to login.
            if (string.IsNullOrEmpty(Settings.AccountEmailSettings) ||
                string.IsNullOrEmpty(Settings.AccountPasswordSettings))
            {
                MainPage = new NavigationPage(new LoginPage());
            }
            else
            {
                MainPage = new NavigationPage(new HomePage());
            }
        }

        private static void SetFontSizes()
        {
            // Set font size (general)
            var labelFontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            var widgetsFontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            /*
             * TitleBarFontSize size is the sum of large NamedSize + 50%.
             * ex: With "17" as default size in iPhone X, added 50% will be "25,5"
             * https://developer.xamarin.com/api/namedsize/
             */
            Application.Current.Resources["TitleBarFontSize"] = 1.5 * labelFontSize;
            Application.Current.Resources["ImportantLabelFontSize"] = 1.5 * labelFontSize;

            /*
             * AdaptiveLargeOrSmallFontSize uses the small NamedSize on Caldabex devices,
             * the large NamedSize otherwise.
             */
            if (IsCaldabex)
            {
                Application.Current.Resources["AdaptiveLargeOrSmallFontSize"] = widgetsFontSize;
            }
            else
            {
                Application.Current.Resources["AdaptiveLargeOrSmallFontSize"] = labelFontSize;
            }

            // Hack margin on NavigationPage Title
            // Only on devices with a notch
            if (DeviceHasNotch)
            {
                // Without a notch, NotchMargin keeps its XAML value of 0,0,0,0.
                Application.Current.Resources["NotchMargin"] = new Thickness(-70, 0, 0, 0);
            }
        }

        protected override void OnStart() { }

        protected override void OnSleep() { }

        protected override void OnResume() { }
    }
}

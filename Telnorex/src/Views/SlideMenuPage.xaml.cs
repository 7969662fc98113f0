/*
 * Builds the left-to-right, full-screen slide-out menu with a transparent backdrop and a
 * slate-blue panel. The constructor binds a SlideMenuViewModel that receives the page's Navigation
 * and the page itself, then fills the panel with a menu layout picked for the device.
 */
using Telnorex.Views.Shared;
using Telnorex.Views.Tablet;
using Telnorex.Views.Caldabex;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SlideMenuPage : SlideMenuView
    {
        private SlideMenuShared _slideMenuShared;
        public SlideMenuPage()
        {
            InitializeComponent();
            // The view model gets this page as well as Navigation.
            BindingContext = new ViewModels.SlideMenuViewModel(Navigation, this);
            IsFullScreen = true;
            MenuOrientations = MenuOrientation.LeftToRight;
            BackgroundViewColor = Color.Transparent;
            BackgroundColor = Color.FromHex("#475e74");
            // Runs last, after InitializeComponent, so the device-specific menu and width are
            // applied over the loaded markup.
            AddSlideMenuPage();
        }

        private void AddSlideMenuPage()
        {
            // The Caldabex device gets a narrower 200-unit menu with its own layout; every other
            // device gets 300.
            if (App.IsCaldabex)
            {
                _slideMenuShared = new SlideMenuCaldabex();
                WidthRequest = 200;
            }
            else
            {
                _slideMenuShared = new SlideMenuTablet();
                WidthRequest = 300;
            }

            // Both layouts are SlideMenuShared, so the panel takes either one, and the field keeps
            // the instance that was shown.
            ContentView.Content = _slideMenuShared;
        }
    }
}

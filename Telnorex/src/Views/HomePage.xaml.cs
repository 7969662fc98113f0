/*
 * Lays out the home page. The constructor creates the view model with the page's navigation and
 * video player. It puts the current date and time in the title bar and refreshes it on a repeating
 * timer, then sets the help text and the slide menu. Each size change sets portrait or landscape
 * layout and scales every font and menu cell size with the page width. These sizes are written
 * into application-wide resources. Appearing and disappearing are passed on to the view model.
 */
using System;
using System.Globalization;
using Telnorex.Commons;
using Telnorex.CustomControls;
using Telnorex.DataAccess.Interfaces;
using Telnorex.ViewModels;
using Plugin.MediaManager;
using Rg.Plugins.Popup.Services;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : MenuContainerPage
    {
        /// <summary>
        /// Set once in the constructor, used as the binding context and sent the page's lifecycle
        /// calls.
        /// </summary>
        private readonly HomeViewModel _homeViewModel;

        public HomePage()
        {
            // Any exception in these steps is only logged, and the steps after the failing one are
            // skipped, so the page can be left partly set up.
            try
            {
                InitializeComponent();
                _homeViewModel = new HomeViewModel(Navigation, VideoPlayer);
                NavigationPage.SetHasNavigationBar(this, false);

                // CultureInfo equality compares culture names, so only an exact fr-FR current
                // culture takes this branch; every other culture formats with the current
                // culture's own day and month names.
                if (CultureInfo.CurrentCulture.Equals(new CultureInfo("fr-FR")))
                {
                    var Culture = new System.Globalization.CultureInfo("fr-FR");
                    TitleBar.TitlePage = (DateTime.Now.ToString("dddd dd MMMM yyyy - HH : mm", Culture)).FirstCharToUpper();
                }
                else
                    TitleBar.TitlePage = (DateTime.Now.ToString("dddd dd MMMM yyyy - HH : mm")).FirstCharToUpper();

                // Device.StartTimer repeats the callback every
                // Constants.MillisecondsDelayToRefreshHome milliseconds for as long as it returns
                // true, and BeginInvokeOnMainThread makes the title change run on the UI thread.
                Device.StartTimer(TimeSpan.FromMilliseconds(Constants.MillisecondsDelayToRefreshHome), () =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Unlike the first branch above, this refresh formats with the current
                        // culture and no explicit culture.
                        TitleBar.TitlePage = (DateTime.Now.ToString("dddd dd MMMM yyyy - HH : mm")).FirstCharToUpper();
                    });
                    // Returning true schedules the next tick; nothing in this page returns false,
                    // so the timer keeps firing after the page disappears.
                    return true;
                });
                TitleBar.CenterOfScreen = true;
                TitleBar.IsHelpVisible = true;
                TitleBar.HelpText = "Vous êtes sur la page d’accueil de votre coach numérique Telnorex. Ici vous avez un aperçu des principales informations liées à votre logement et votre consommation d’énergie.\r\n\r\nLes principales fonctions à connaitre:\r\n   • Tuile orange : vous indique lorsqu’Telnorex a détecté une situation qui pourrait être améliorée vis-à-vis de vos consommations. Vous pouvez consulter la notification quand vous voulez. Lorsque vous êtes sur le message, cliquez ok pour le faire disparaitre. Si vous ne voulez plus qu’Telnorex vous envoie cette notification, cliquez sur « Ne plus afficher ». Vous pouvez toujours réactiver les notifications désactivées depuis le menu paramètres.\r\n   • Tuile verte à gauche : vous indique à quel niveau de prime vous vous situez actuellement. En cliquant dessus vous verrez à quelle distance se situe le prochain palier.\r\n   • Large tuile bleue en bas à droite : vous indique combien d’économie d’énergie vous avez engendré par rapport à un logement classique construit au même moment que la Tour Solsatra Danube. En cliquant dessus vous accédez au détail de vos consommations.\r\n   • Large tuile bleue en haut à gauche : pour la météo du moment et les prévisions à 24h.";
                // SlideMenu is the slide-over menu property inherited from SlideOverKit's
                // MenuContainerPage.
                SlideMenu = new SlideMenuPage();

                // Only narrow Android displays, under 900 in App.DisplayScreenWidth, get the two
                // labels fixed at font size 9; other devices keep their XAML sizes.
                if (App.DisplayScreenWidth < 900 && Device.RuntimePlatform == Device.Android)
                {
                    lblKwh.FontSize = 9;
                    lblean.FontSize = 9;
                }

                // The handler is subscribed last, so the sizing in OnSizeChanged first runs when
                // layout gives the page a size.
                BindingContext = _homeViewModel;
                SizeChanged += OnSizeChanged;
            }
            catch (Exception e)
            {
                DependencyService.Get<ILogService>().WriteLog(e.ToString());
            }
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the back press was handled, so the hardware back
        /// button does nothing on this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
           _homeViewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Exceptions from the view model are swallowed so that base.OnDisappearing below
                // still runs.
                _homeViewModel.OnDisappearing();
            }
            catch (Exception)
            {
                
            }
            base.OnDisappearing();
        }

        /// <summary>
        /// Runs on every size change, including rotation, and fully recomputes the layout each
        /// time, so portrait and landscape can alternate freely.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            double defaultWidth;
            if (IsPortrait())
            {
                // Reference width over actual width, so dividing a design size by it scales that
                // size with the page width. Example: non-Caldabex portrait at Width 400 gives 800 /
                // 400 = 2, and a big text of 34 becomes 17.
                defaultWidth = App.IsCaldabex ? 1000.00 / Width : 800.00 / Width;
                // Design size for each menu grid row and column before scaling; at the ratio of 2
                // in the example above it becomes 100.
                var heightGrid = 200.00;
                var sizeTitleWeather = 16.00;
                var sizeBigText = App.IsCaldabex ? 30 : 34;
                var sizeExtraBigText = 42.00;
                // The Android-Caldabex and iOS checks can never both be true, so their order has no
                // effect.
                if (Device.OS == TargetPlatform.Android && App.IsCaldabex)
                {
                    sizeExtraBigText = 38.00;
                }
                if (Device.OS == TargetPlatform.iOS)
                {
                    sizeExtraBigText = 20;
                }
                var sizeInfoText = 22.00;
                var sizeUnitText = 20.00;
                var sizeNumberOfText = 32.00;
                var sizeIconCell = 65.00;
                var sizeTomorrowLittleText=46.00;
                var refreshSize=17.00;
                
                // In portrait the first column collapses to zero and the second takes all the
                // width, with the video player hidden.
                MainGrid.ColumnDefinitions[0].Width=new GridLength(0);
                MainGrid.ColumnDefinitions[1].Width= new GridLength(1, GridUnitType.Star);
                VideoPlayer.IsVisible = false;
                
                // These keys are set on Application.Current.Resources and not on the page, so any
                // view using them as dynamic resources anywhere in the app picks up the new sizes.
                // Example: a weather title of 16 at ratio 2 becomes 8.
                Application.Current.Resources["HomeTitleWeather"] = sizeTitleWeather / defaultWidth;
                Application.Current.Resources["HomeBigText"] = sizeBigText / defaultWidth;
                Application.Current.Resources["HomeExtraBigText"] = sizeExtraBigText / defaultWidth;
                Application.Current.Resources["HomeInfoText"] = sizeInfoText / defaultWidth;
                Application.Current.Resources["HomeUnitText"] = sizeUnitText / defaultWidth;
                Application.Current.Resources["HomeNumberOfText"] = sizeNumberOfText / defaultWidth;
                Application.Current.Resources["HomeTomorrowLittleText"] = sizeTomorrowLittleText / defaultWidth;
                Application.Current.Resources["RefreshDateText"] = refreshSize / defaultWidth;
                Application.Current.Resources["IconSizeCell"] = sizeIconCell / defaultWidth;
                
                // Rows and columns get the same value, so every menu cell is square.
                foreach (var rowDefinition in GridMenu.RowDefinitions)
                    rowDefinition.Height = heightGrid / defaultWidth;
                foreach (var columnDefinition in GridMenu.ColumnDefinitions)
                    columnDefinition.Width = heightGrid / defaultWidth;
            }
            else
            {
                // Landscape uses wider reference widths. Example: non-Caldabex at Width 640 gives
                // 1280 / 640 = 2, so an extra big text of 50 becomes 25.
                defaultWidth = App.IsCaldabex ? 1500.00 / Width : 1280.00 / Width;
                var heightGrid = 180.00;

                var sizeTitleWeather = 16.00;
                var sizeBigText = App.IsCaldabex ? 30 : 34;
                var sizeExtraBigText = 50.00;
                if (Device.OS == TargetPlatform.Android && App.IsCaldabex)
                {
                    sizeExtraBigText = 42.00;
                }
                if (Device.OS == TargetPlatform.iOS)
                {
                    sizeExtraBigText = 45;
                }
                var sizeInfoText = 19.50;
                var sizeUnitText = 20.00;
                var sizeNumberOfText = 29.00;
                var sizeIconCell = 50.00;
                var sizeTomorrowLittleText=36.00;
                var refreshSize=17.00;
                
                // In landscape the first column takes 40% of the width and the second 60%, and the
                // video player is shown.
                MainGrid.ColumnDefinitions[0].Width=new GridLength(0.4, GridUnitType.Star);
                MainGrid.ColumnDefinitions[1].Width= new GridLength(0.6, GridUnitType.Star);
                VideoPlayer.IsVisible = true;
                
                Application.Current.Resources["HomeTitleWeather"] = sizeTitleWeather / defaultWidth;
                Application.Current.Resources["HomeBigText"] = sizeBigText / defaultWidth;
                Application.Current.Resources["HomeExtraBigText"] = sizeExtraBigText / defaultWidth;
                Application.Current.Resources["HomeInfoText"] = sizeInfoText / defaultWidth;
                Application.Current.Resources["HomeUnitText"] = sizeUnitText / defaultWidth;
                Application.Current.Resources["HomeNumberOfText"] = sizeNumberOfText / defaultWidth;
                Application.Current.Resources["HomeTomorrowLittleText"] = sizeTomorrowLittleText / defaultWidth;
                Application.Current.Resources["RefreshDateText"] = refreshSize / defaultWidth;
                Application.Current.Resources["IconSizeCell"] = sizeIconCell / defaultWidth;
                
                // At Width 640 in the non-Caldabex case, each menu cell becomes 180 / 2 = 90 on a
                // side.
                foreach (var rowDefinition in GridMenu.RowDefinitions)
                    rowDefinition.Height = heightGrid / defaultWidth;
                foreach (var columnDefinition in GridMenu.ColumnDefinitions)
                    columnDefinition.Width = heightGrid / defaultWidth;
            }
        }

        bool IsPortrait()
        {
            // A square page, where Width equals Height, counts as portrait.
            return !(Width > Height);
        }
    }
}

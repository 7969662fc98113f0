/*
 * Builds a page that shows states through a view model, hides the navigation bar, and sets up a
 * slide menu and a title bar with help text. The view model is notified when the page appears, and
 * its data loop is stopped when the page disappears. Each size change rescales shared cell and
 * text sizes to the current page width.
 */
using Telnorex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatesPage
    {
        private readonly StatesViewModel _statesViewModel;

        public StatesPage()
        {
            InitializeComponent();

            _statesViewModel = new StatesViewModel(Navigation);
            BindingContext = _statesViewModel;

            NavigationPage.SetHasNavigationBar(this, false);

            SlideMenu = new SlideMenuPage();

            TitleBar.TitlePage = Title;
            TitleBar.IsHelpVisible = true;
            TitleBar.HelpText = "Cette page vous indique les états de vos lumières (allumées ou éteintes), la position de vos volets, les températures des pièces ainsi que l’état du bouton présence/absence. Pour utiliser le système domotique, vous devez utiliser l’application Caldabex Energy.";

            SizeChanged += OnPageSizeChanged;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _statesViewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Stops the loop each time the page leaves the screen, mirroring the call made in
            // OnAppearing.
            _statesViewModel.StopDataLoop();
            base.OnDisappearing();
        }

        private void OnPageSizeChanged(object sender, System.EventArgs e)
        {
            double factor;
            double statesCellSize;
            double stateBigText;
            double stateInfoText;
            double stateUnitText;
            double stateExtraBigText;
            double stateExtraInfoText;
            double refreshDateText;

            // The design sizes below assume an 800-wide portrait or 1280-wide landscape page.
            // Dividing by factor scales them to the real width: a 400-wide portrait page gives
            // factor 2, so a cell size of 250 becomes 125.
            if (IsPortrait())
            {
                factor = 800 / Width;
                statesCellSize = 250;
                stateBigText = 60;
                stateInfoText = 28;
                stateUnitText = 45;
                stateExtraBigText = 55;
                stateExtraInfoText = 45;
                refreshDateText = 17;
            }
            else
            {
                factor = 1280 / Width;
                statesCellSize = 225;
                stateBigText = 55;
                stateInfoText = 23;
                stateUnitText = 40;
                stateExtraBigText = 50;
                stateExtraInfoText = 40;
                refreshDateText = 17;
            }

            // These values go into application-wide resources, so any element using these keys
            // picks them up, not only this page.
            Application.Current.Resources["StatesCellSize"] = statesCellSize / factor;
            Application.Current.Resources["StateBigText"] = stateBigText / factor;
            Application.Current.Resources["StateInfoText"] = stateInfoText / factor;
            Application.Current.Resources["StateUnitText"] = stateUnitText / factor;
            Application.Current.Resources["StateExtraBigText"] = stateExtraBigText / factor;
            Application.Current.Resources["StateExtraInfoText"] = stateExtraInfoText / factor;
            Application.Current.Resources["RefreshDateText"] = refreshDateText / factor;            
        }

        private bool IsPortrait()
        {
            // Equal width and height count as portrait.
            return !(Width > Height);
        }
    }
}

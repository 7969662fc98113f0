/*
 * Builds a page with no navigation bar, a slide-out menu and a title bar without help, binds it to
 * a CarbonFootprintViewModel, then places a layout chosen per device type in its ContentView.
 */
using Telnorex.Views.Shared;
using Telnorex.ViewModels;
using Xamarin.Forms;
using Telnorex.Views.Caldabex;
using Telnorex.Views.Tablet;

namespace Telnorex.Views
{
	public partial class CarbonFootprintPage : SlideOverKit.MenuContainerPage
	{
        #region Private Members

        private CarbonFootprintPageShared _carbonFootprintPageShared;

        private readonly CarbonFootprintViewModel _viewModel;

        #endregion

        #region Constructor

        public CarbonFootprintPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            this.SlideMenu = new SlideMenuPage();

            // The title bar takes the page's Title as it stands after InitializeComponent has run.
            TitleBar.TitlePage = this.Title;
            TitleBar.IsHelpVisible = false;

            // The view model is given this page's Navigation.
            _viewModel = new CarbonFootprintViewModel(Navigation);

            BindingContext = _viewModel;

            AddCarbonFootprintPage();
        }

        #endregion

        #region Private Methods

        //Ajoute la page shared dans la ContentView corresondante
        private void AddCarbonFootprintPage()
        {
            // App.IsCaldabex picks the kiosk layout, otherwise the tablet layout; both derive from
            // CarbonFootprintPageShared so the page holds either.
            if(App.IsCaldabex)
            {
                _carbonFootprintPageShared = new CarbonFootprintPageCaldabex();
            }
            else
            {
                _carbonFootprintPageShared = new CarbonFootprintPageTablet();
            }

            // Any earlier content of the ContentView is replaced, and the layout takes the page's
            // BindingContext, the view model set above, by inheritance.
            ContentView.Content = _carbonFootprintPageShared;
        }

        #endregion
	}
}

/*
 * Builds the consumption details page: a layout chosen per device type supplies the hybrid web
 * view that the view model draws its combo chart into, and "Refresh" messages sent through
 * MessagingCenter by "HybridWebViewCombo" reload that view with new content. The constructor must
 * create the layout before the view model, because the view model is handed the web view when it
 * is built. Each time the page appears, the layout is notified first and then the view model is
 * initialized. Once the page has no parent, it stops listening for refreshes.
 */
using System;
using Telnorex.Commons;
using Telnorex.CustomControls;
using Telnorex.ViewModels;
using Telnorex.Views.Shared;
using Xamarin.Forms;
using SlideOverKit;
using Telnorex.Views.Caldabex;
using Telnorex.Views.Tablet;

namespace Telnorex.Views
{
	public partial class ConsumptionDetailsPage : MenuContainerPage
    {
        #region Private Members

        private readonly ConsumptionDetailsViewModel _consumptionDetailsViewModel;

        private string _sourceType;

        private MyHybridWebView _customWebView;

        private ConsumptionDetailsPageShared _consumptionDetailsPageShared;

        #endregion

        #region Constructor

        public ConsumptionDetailsPage(string data)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            this.SlideMenu = new SlideMenuPage();

            TitleBar.TitlePage = this.Title;
            TitleBar.IsHelpVisible = true;
            TitleBar.HelpText = "En cliquant sur le menu déroulant en haut à droite, vous pouvez choisir quel poste afficher sur le graphique afin de visualiser l’évolution de vos consommations sur une période donnée.\r\nVous pouvez vous situer par rapport à vos voisins sur la période sélectionnée et à vous-même sur l’exercice précédent.";
            TitleBar.Image = Constants.ImageBackPath;

            // The lambda reads _customWebView when a message arrives, so a "Refresh" sent before
            // AddConsumptionDetailsPage has run would hit a null field. The page itself subscribes,
            // so OnParentSet can release it when the page is popped.
            MessagingCenter.Subscribe<string, string>(this, "Refresh", (sender, args) =>
            {
                // Messages from any other sender are ignored, so only the combo chart control can
                // cause a reload.
                if (sender != "HybridWebViewCombo")
                {
                    return;
                }

                this._customWebView.LoadContent(args, null);
            });

            AddConsumptionDetailsPage();

            _sourceType = data;

            // _customWebView has been filled only because AddConsumptionDetailsPage ran above;
            // "ComboChart" and the caller's source type pass straight to the view model.
            _consumptionDetailsViewModel = new ConsumptionDetailsViewModel(Navigation, _customWebView, "ComboChart", _sourceType);

            BindingContext = _consumptionDetailsViewModel;
        }

        #endregion

        #region Private Methods

        //Ajoute la page shared dans la ContentView corresondante
        private void AddConsumptionDetailsPage()
        {
            if (App.IsCaldabex)
            {
                _consumptionDetailsPageShared = new ConsumptionDetailsPageCaldabex();
            }
            else
            {
                _consumptionDetailsPageShared = new ConsumptionDetailsPageTablet();
            }

            // The web view comes from the chosen layout, so the Refresh handler and the view model
            // both act on the control that is actually shown.
            _customWebView = _consumptionDetailsPageShared.GetCustomWebView();

            ContentView.Content = _consumptionDetailsPageShared;
        }

        #endregion

        #region Overrides

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _consumptionDetailsPageShared.OnAppearing();

            // Runs on every appearance, including returns from pages pushed on top, not only the
            // first.
            _consumptionDetailsViewModel.Initialize();
        }

        /// <summary>
        /// A page popped off the navigation has no parent: it takes no more chart refreshes.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null)
                MessagingCenter.Unsubscribe<string, string>(this, "Refresh");
        }

        #endregion
    }
}

/*
 * Builds the consumption screen: it hides the navigation bar, attaches a slide menu and sets up
 * the title bar with help text. It then puts a platform-specific inner view into the page and
 * takes that view's hybrid web view. A view model is created around that web view and becomes the
 * binding context. "Refresh" messages carrying content are loaded into the same web view.
 * Appearing events are passed on to the inner view and then to the view model.
 */
using Telnorex.CustomControls;
using Telnorex.ViewModels;
using Telnorex.Views.Shared;
using Telnorex.Views.Tablet;
using Telnorex.Views.Caldabex;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SlideOverKit;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumptionPage : MenuContainerPage
    {
        private readonly ConsumptionViewModel _consumptionViewModel;
        private ConsumptionPageShared _consumptionPageShared;
        private MyHybridWebView _customWebView;
        
        public ConsumptionPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            SlideMenu = new SlideMenuPage();
            TitleBar.TitlePage = Title;
            TitleBar.IsHelpVisible = true;
            TitleBar.HelpText =
                "L’anneau vous indique la répartition de vos consommations par usage. En cliquant sur l’anneau vous pouvez voir le détail de chaque poste et de chaque période. \r\nCette page vous indique aussi quel poste de consommation est le plus important et sur lequel vous pouvez le plus progresser. En cliquant sur le bouton conseil vous pouvez aller voir les pistes d’amélioration de vos usages énergétiques.\r\nEnfin, vous pouvez vous situer par rapport à vos voisins sur la période sélectionnée et à vous-même sur l’exercice précédent (année précédent, même mois de l’année précédente, semaine précédente).";

            // The subscriber key is a string literal, so every page instance uses the same key;
            // unsubscribing first drops any handler left by an earlier instance, so one message is
            // not loaded twice.
            MessagingCenter.Unsubscribe<string, string>("HybridWebViewDonut", "Refresh");
            MessagingCenter.Subscribe<string, string>("HybridWebViewDonut", "Refresh", (sender, args) =>
            {
                // The first argument to Subscribe is only the subscriber key and does not filter
                // senders, so this check ignores "Refresh" messages from any other sender.
                if (sender != "HybridWebViewDonut") return;
                _customWebView.LoadContent(args, null);
            });

            // This must run before the view model is built, because it assigns the _customWebView
            // that is passed in on the next step.
            AddConsumptionPage();

            _consumptionViewModel = new ConsumptionViewModel(Navigation, _customWebView, "Donut");
            BindingContext = _consumptionViewModel;
        }

        private void AddConsumptionPage()
        {
            if (App.IsCaldabex)
            {
                _consumptionPageShared = new ConsumptionPageCaldabex();
                _customWebView = _consumptionPageShared.GetCustomWebView();
            }
            else
            {
                _consumptionPageShared = new ConsumptionPageTablet();
                _customWebView = _consumptionPageShared.GetCustomWebView();
            }
            ContentView.Content = _consumptionPageShared;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The inner view is notified before the view model.
            _consumptionPageShared.OnAppearing();
            _consumptionViewModel.OnAppearing();
        }
    }
}

/*
 * Sets up the feedback screen inside a slide-menu container page. The constructor hides the
 * navigation bar, fills the title bar, binds a FeedbacksViewModel built from this page's
 * Navigation, then places one of two layout views chosen by App.IsCaldabex. Each appearance
 * forwards to the view model after the base handler.
 */
using Telnorex.ViewModels;
using Telnorex.Views.Shared;
using Telnorex.Views.Tablet;
using Telnorex.Views.Caldabex;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbacksPage : MenuContainerPage
    {
        private readonly FeedbacksViewModel _feedbacksViewModel;
        private FeedbacksPageShared _feedbacksPageShared;
        public FeedbacksPage() : base()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Title is copied once, after InitializeComponent, so later Title changes don't reach
            // the title bar.
            TitleBar.TitlePage = Title;
            TitleBar.IsHelpVisible = false;
            SlideMenu = new SlideMenuPage();
            _feedbacksViewModel = new FeedbacksViewModel(Navigation);
            BindingContext = _feedbacksViewModel;
            // Runs after BindingContext is set, so the inserted layout inherits the same view
            // model unless it sets its own.
            AddFeedbacksPage();
        }

        private void AddFeedbacksPage()
        {
            if (App.IsCaldabex)
            {
                _feedbacksPageShared = new FeedbacksPageCaldabex();
            }
            else
                _feedbacksPageShared = new FeedbacksPageTablet();

            ContentView.Content = _feedbacksPageShared;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _feedbacksViewModel.OnAppearing();

        }
    }
}

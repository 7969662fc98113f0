using System.Collections.Generic;
using System.Windows.Input;
using Telnorex.Commons;
using Telnorex.Services;
using Telnorex.Views;
using SlideOverKit;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    /// <summary>
    /// View model of the slide menu. The menu lists the pages that no other screen opens; the
    /// analysis pages are reached from the "Mon logement" hub and the home tiles.
    /// </summary>
    public class SlideMenuViewModel : BaseViewModel
    {
        private readonly SlideMenuPage _slideMenuPage;
        private SlideMenuItem _selectedPage;
        private ICommand _closeMenuCommand;
        private ICommand _deconnexionCommand;

        public SlideMenuViewModel(INavigation navigation, SlideMenuPage slideMenuPage) : base(navigation)
        {
            _slideMenuPage = slideMenuPage;
            SlideMenuItems = new List<SlideMenuItem>
            {
                new SlideMenuItem { IconImage = "home", Title = "Accueil", CreatePage = () => new HomePage() },
                new SlideMenuItem { IconImage = "housing", Title = "Mon logement", CreatePage = () => new HousingPage() },
                new SlideMenuItem { IconImage = "building", Title = "Mon bâtiment", CreatePage = () => new BuildingPage() },
                new SlideMenuItem { IconImage = "feedbacks", Title = "Vos remarques", CreatePage = () => new FeedbacksPage() },
                new SlideMenuItem { IconImage = "settings", Title = "Réglages", CreatePage = () => new SettingsMainPage() },
                new SlideMenuItem { IconImage = "about", Title = "À propos", CreatePage = () => new AboutPage() }
            };
        }

        public List<SlideMenuItem> SlideMenuItems { get; }

        /// <summary>
        /// Choosing an entry closes the menu and opens its page. The selection is then cleared, so
        /// the same entry can be chosen again.
        /// </summary>
        public SlideMenuItem SelectedPage
        {
            get => _selectedPage;
            set
            {
                _selectedPage = value;
                RaisePropertyChanged(nameof(SelectedPage));
                if (value == null)
                    return;

                CloseMenu();
                GoToSpecificPage(value.CreatePage());
                _selectedPage = null;
                RaisePropertyChanged(nameof(SelectedPage));
            }
        }

        public ICommand CloseMenuCommand => _closeMenuCommand ?? (_closeMenuCommand = new RelayCommand(param => CloseMenu()));

        /// <summary>
        /// Runs beside the button's Clicked handler, which shows the login page: it ends the
        /// session, so the next start asks for the login again and the next login downloads
        /// everything and closes its waiting popup.
        /// </summary>
        public ICommand DeconnexionCommand => _deconnexionCommand ?? (_deconnexionCommand = new RelayCommand(DoDeconnexionCommand));

        private void DoDeconnexionCommand(object param)
        {
            BackgroundService.StopPolling();
            Settings.AccountEmailSettings = string.Empty;
            Settings.AccountPasswordSettings = string.Empty;
            Settings.IsFirstDownloadAfterConnection = true;
            Settings.IsAllDataDownloaded = false;
            Constants.LoginToken = null;
            Constants.AuthenticationToken = null;
        }

        private void CloseMenu()
        {
            (_slideMenuPage.Parent as MenuContainerPage)?.HideMenu();
        }
    }
}

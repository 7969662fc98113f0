/*
 * Backs the login screen. ConnectCommand checks that Email and Password are filled in, saves them
 * to Settings and then starts Login. Login clears Constants.LoginToken and asks SolsatraService to
 * log in. On success it opens a waiting popup and moves to HomePage; on failure it shows a warning
 * popup. IsLoginButtonEnabled is off for the whole attempt and comes back on only after a failed
 * login.
 */
using System.Windows.Input;
using Telnorex.Commons;
using Telnorex.Services;
using Telnorex.Views;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {

        private string _email;
        private string _password;
        private bool _isLoginButtonEnabled;
        private ICommand _connectCommand;
        private readonly WarningPopupManagement _warningPopup;
        private readonly WaitingPopupManagement _waitingPopup;

        public LoginViewModel(INavigation navigation) : base(navigation)
        {
            _warningPopup = new WarningPopupManagement(navigation);
            _waitingPopup = new WaitingPopupManagement(navigation, "Téléchargement des données...");
            // Starts enabled so the first tap can reach ConnectCommand.
            this.IsLoginButtonEnabled = true;
        }

        private async void Login()
        {
            // Turned off before the await so repeated taps cannot start overlapping attempts while
            // the service call runs; on success it stays off.
            IsLoginButtonEnabled = false;
            // Clears any token from an earlier session before the new attempt.
            Constants.LoginToken = null;
            SolsatraService solsatraService = new SolsatraService();
            bool isConnectingAuthorized = await solsatraService.Login();

            if (isConnectingAuthorized)
            {
                // The waiting popup is opened before navigating to HomePage and is not closed
                // here.
                await _waitingPopup.Open();
                GoToSpecificPage(new HomePage());
            }
            else
            {
                await _warningPopup.Open("E-mail ou mot de passe incorrect.", true);
                IsLoginButtonEnabled = true;
            }
        }   

        public string Email
        {
            get => _email;
            set
            {
                _email = value;
                RaisePropertyChanged("Email");
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                RaisePropertyChanged("Password");
            }
        }

        public bool IsLoginButtonEnabled
        {
            get => _isLoginButtonEnabled;
            set
            {
                _isLoginButtonEnabled = value;
                RaisePropertyChanged("IsLoginButtonEnabled");
            }
        }

        /// <summary>
        /// Created on first read and cached, so every binding gets the same Command instance.
        /// </summary>
        public ICommand ConnectCommand => _connectCommand ?? (_connectCommand = new Command(DoConnectCommand));

        private async void DoConnectCommand(object param)
        {
            // Checks run in order and only the first missing field is reported, with no login
            // attempt; IsNullOrEmpty lets a whitespace-only value through.
            if (string.IsNullOrEmpty(Email))
                await _warningPopup.Open("L'e-mail est requis.", true);
            else if (string.IsNullOrEmpty(Password))
                await _warningPopup.Open("Le mot de passe est requis.", true);
            else
            {
                // Credentials are written to Settings before Login runs, so they stay saved even
                // if the login is then refused.
                Settings.AccountEmailSettings = Email;
                Settings.AccountPasswordSettings = Password;
                Login();
            }
        }
    }
}

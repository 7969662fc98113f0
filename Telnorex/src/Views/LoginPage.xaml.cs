/*
 * Hosts the login screen: its view model gets this page's Navigation, and the content area shows
 * one of two shared login views, chosen by App.IsCaldabex.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telnorex.Commons;
using Telnorex.ViewModels;
using Telnorex.Views.Shared;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private LoginPageShared _loginPage;

        public LoginPage()
        {
            InitializeComponent();
            BindingContext = new LoginViewModel(Navigation);
            AddLoginPage();
        }

        private void AddLoginPage()
        {
            if(App.IsCaldabex)
            {
                _loginPage = new Caldabex.LoginPageCaldabex();
            }
            else
            {
                _loginPage = new Tablet.LoginPageTablet();
            }

            // The chosen view, also kept in _loginPage, replaces whatever ContentView showed
            // before.
            ContentView.Content = _loginPage;
        }
    }
}

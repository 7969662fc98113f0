/*
 * Caldabex layout of the login screen: it only loads its XAML markup, adding nothing to
 * LoginPageShared.
 */
using Telnorex.Views.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views.Caldabex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPageCaldabex : LoginPageShared
    {
        public LoginPageCaldabex()
        {
            InitializeComponent();
        }
    }
}

/*
 * Tablet layout of the login screen: it only loads its XAML markup, adding nothing to
 * LoginPageShared.
 */
using Telnorex.Views.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPageTablet : LoginPageShared
    {
        public LoginPageTablet()
        {
            InitializeComponent();
        }
    }
}

using Xamarin.Forms;

namespace Telnorex.Views.Shared
{
    /// <summary>
    /// Base of the login layouts. It sits inside LoginPage, so it is bound to the page's
    /// LoginViewModel.
    /// </summary>
    public abstract class LoginPageShared : ContentView
    {
        protected LoginPageShared()
        {
        }
    }
}

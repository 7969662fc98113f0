/*
 * A shared profile view that binds itself to a new ProfilViewModel using its own Navigation.
 */
namespace Telnorex.Views.Shared
{
    using Telnorex.ViewModels;
    using Xamarin.Forms;

    public class ProfilViewShared : ContentView
    {
        public ProfilViewShared()
        {
            BindingContext = new ProfilViewModel(Navigation);
        }
    }
}

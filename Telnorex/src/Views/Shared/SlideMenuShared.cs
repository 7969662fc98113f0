/*
 * A base for slide menus. Logging out swaps the application's root page for a new LoginPage inside
 * a NavigationPage.
 */
using System;
using Xamarin.Forms;

namespace Telnorex.Views.Shared
{
    public abstract class SlideMenuShared : ContentView
    {
        protected SlideMenuShared()
        {
        }

        protected void OnDeconnexionClicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}

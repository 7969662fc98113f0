/*
 * Builds a settings page inside a slide-menu container and keeps one app-wide font size in step
 * with the page's width. The constructor binds a view model that gets the page's navigation, hides
 * the navigation bar, attaches a slide menu, fills the title bar, and then subscribes to size
 * changes. Each resize picks a reference width and base size from the orientation and
 * App.IsCaldabex, then writes the scaled value into the "SettingsTabTitle" resource.
 */
using Telnorex.DataAccess.Interfaces;
using Telnorex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsMainPage : SlideOverKit.MenuContainerPage
    {
        public SettingsMainPage()
        {
            try
            {
                InitializeComponent();
                
                BindingContext = new SettingsMainViewModel(this.Navigation);
                NavigationPage.SetHasNavigationBar(this, false);
                 
                this.SlideMenu = new SlideMenuPage();

                // TitleBar is created by InitializeComponent, so these assignments must come after
                // it.
                TitleBar.TitlePage = Title;

                TitleBar.IsHelpVisible = true;

                TitleBar.HelpText = "Ici vous pouvez gérer les paramètres de votre application Telnorex. \r\nDans l’onglet gestion des notifications vous pouvez notamment régler le niveau d’intervention d’Telnorex et réactiver les notifications précédemment désactivées.";

                // The handler is subscribed last, so any exception thrown above skips it and the
                // catch only logs, leaving the resource unscaled.
                SizeChanged += OnPageSizeChanged;
            }
            catch (Exception e)
            {
                // A failure while building the page is logged, as on the home page.
                DependencyService.Get<ILogService>().WriteLog(e.ToString());
            }
        }

        private void OnPageSizeChanged(object sender, EventArgs e)
        {
            double factorWidth;
            double titleSize;
            // The four branches pair a reference width with a base size, so the same page width
            // gives different font sizes per orientation and flag.
            if (IsPortrait())
            {
                //Portrait
                if (App.IsCaldabex)
                {
                    factorWidth = 1000.0 / this.Width;
                    titleSize = 20;
                }
                else
                {
                    factorWidth = 800.0 / this.Width;
                    titleSize = 25;
                }
            }
            else
            {
                //Landscape
                if (App.IsCaldabex)
                {
                    factorWidth = 1500.0 / this.Width;
                    titleSize = 25;
                }
                else
                {
                    factorWidth = 1280.0 / this.Width;
                    titleSize = 20;
                }

            }

            // The font size works out to titleSize * Width / reference width, so it grows with
            // the page. For example, non-Caldabex portrait at width 400 gives 25 * 400 / 800 = 12.5.
            // This replaces an application-wide resource.
            App.Current.Resources["SettingsTabTitle"] = (titleSize) / factorWidth;
        }

        bool IsPortrait()
        {
            // A square page, where width equals height, counts as portrait.
            if (this.Width > this.Height)
                return false;
            else
                return true;
        }
    }
}

/*
 * Builds a page with no navigation bar, gives its title to a title bar with help hidden, and
 * attaches a slide menu. Whenever the page size changes, it rearranges a two-column grid. A tap
 * handler opens an external web page.
 */
using System;
using Telnorex.DataAccess.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage
    {
        public AboutPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            TitleBar.TitlePage = this.Title;
            TitleBar.IsHelpVisible = false;
            SlideMenu = new SlideMenuPage();

            this.SizeChanged += OnSizeChanged;
        }

        bool IsPortrait()
        {
            // A square page (Width equal to Height) counts as portrait; only a strictly wider page
            // is landscape.
            return !(Width > Height);
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            if (IsPortrait())
            {
                MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
                MainGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                // Landscape splits the columns 0.4 to 0.6 by star sizing; for example, 1000 units
                // of width gives 400 and 600.
                MainGrid.ColumnDefinitions[0].Width = new GridLength(0.4, GridUnitType.Star);
                MainGrid.ColumnDefinitions[1].Width = new GridLength(0.6, GridUnitType.Star);
            }
        }

        void InfoclimatTapped(object sender, EventArgs e)
        {
            try
            {
                Device.OpenUri(new System.Uri("http://www.infoclimat.fr"));
            }
            catch (Exception ex)
            {
                // A failure to open the page is logged and swallowed, so the tap does not crash
                // the page.
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }


    }
}

/*
 * Hides the navigation bar, attaches a slide-out menu page, copies the page title into the title
 * bar, then binds a view model given the page's navigation and title bar.
 */
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telnorex.ViewModels;
using Telnorex.CustomControls;

namespace Telnorex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BuildingPage : MenuContainerPage
	{
		public BuildingPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);

			SlideMenu = new SlideMenuPage();
			TitleBar.TitlePage = this.Title;

			BindingContext = new BuildingViewModel(Navigation, TitleBar);
		}
	}
}

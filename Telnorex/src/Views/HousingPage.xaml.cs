/*
 * Builds the housing page by binding a view model that receives this page's navigation, hiding the
 * navigation bar, attaching a slide menu and setting up the title bar; on each resize it may
 * override two app-wide resources.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telnorex.ViewModels;
using SlideOverKit;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HousingPage : MenuContainerPage
    {
		public HousingPage ()
		{
			InitializeComponent ();
			BindingContext = new HousingViewModel(Navigation);
			NavigationPage.SetHasNavigationBar(this, false);
			this.SlideMenu = new SlideMenuPage ();

			// The title is copied once here, so later changes to Title do not reach the title bar.
			TitleBar.TitlePage = base.Title;
			TitleBar.IsHelpVisible = false;
			SizeChanged += OnPageSizeChanged;
		}

		private void OnPageSizeChanged(object sender, EventArgs e)
		{
			if (App.IsCaldabex)
			{
				// These writes go to application-wide resources, so every view using these keys
				// changes, and each resize writes the same values again.
				Xamarin.Forms.Application.Current.Resources["HousingCellSize"] = 140;
				Xamarin.Forms.Application.Current.Resources["HousingTextSize"] = 17;
			}
		}

		private bool IsPortrait()
		{
			// A square page counts as portrait.
			return Width <= Height;
		}
    }
}

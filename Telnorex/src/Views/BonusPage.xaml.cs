/*
 * Shows the bonus screen in a slide-menu container: the constructor sets up the title bar and its
 * help text, binds a BonusViewModel, and fills the content area with a Caldabex or tablet layout.
 * Each appearance is passed on to the view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telnorex.ViewModels;
using Telnorex.Views.Tablet;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using Telnorex.Views.Caldabex;
using Telnorex.Views.Shared;

namespace Telnorex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BonusPage : SlideOverKit.MenuContainerPage
	{
		private readonly BonusViewModel _bonusViewModel;
		private BonusPageShared _bonusPageShared;

		public BonusPage()
		{
			InitializeComponent();
			NavigationPage.SetHasNavigationBar(this, false);
			SlideMenu = new SlideMenuPage();
			TitleBar.TitlePage = Title;
			TitleBar.IsHelpVisible = true;
			TitleBar.HelpText = "Cette page vous indique à quel niveau du bonus vous êtes éligible pour la période en cours. Il s’agit d’une tendance et il est nécessaire de maintenir le cap pendant une année complète pour obtenir le bonus.";
			_bonusViewModel = new BonusViewModel(Navigation);
			BindingContext = _bonusViewModel;
			AddBonusPage();
		}

		private void AddBonusPage()
		{
			// App.IsCaldabex alone picks the layout; both layouts share the BonusPageShared base.
			if (App.IsCaldabex)
			{
				_bonusPageShared = new BonusPageCaldabex();
			}
			else
			{
				_bonusPageShared = new BonusPageTablet();
			}
			// The layout is kept in _bonusPageShared so OnParentSet can later unsubscribe that
			// same instance from "Refresh".
			Content.Content = _bonusPageShared;
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Runs on every appearance, not only the first, after the base handler.
			_bonusViewModel.OnAppearing();
		}

		/// <summary>
		/// A page popped off the navigation has no parent: its layout takes no more chart refreshes.
		/// </summary>
		protected override void OnParentSet()
		{
			base.OnParentSet();
			if (Parent == null)
				MessagingCenter.Unsubscribe<string, string>(_bonusPageShared, "Refresh");
		}

	}
}

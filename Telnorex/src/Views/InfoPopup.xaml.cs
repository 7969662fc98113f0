/*
 * Shows a popup whose title label text is set through SetText, and keeps a static flag telling
 * whether a popup of this type is on screen. Both buttons close it through Rg.Plugins.Popup
 * navigation, and one of them sets a Settings flag first.
 */
using System;
using Telnorex.Commons;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPopup : PopupPage
    {
        /// <summary>
        /// Static, so one value covers all instances; it becomes true on appearing and false on
        /// disappearing.
        /// </summary>
        public static bool IsOpened { set; get; }

        public InfoPopup()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private void CloseButton_OnClicked(object sender, EventArgs e)
        {
            Close();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsOpened = true;
        }

        protected override void OnDisappearing()
        {
            IsOpened = false;
            base.OnDisappearing();
        }

        public async void Close()
        {
            await Navigation.PopPopupAsync();
        }

        public void SetText(string title)
        {
            TitleLabel.Text = title;
        }

        private void NePlusAfficherButton_OnClicked(object sender, EventArgs e)
        {
            Settings.NePlusAfficherConversionEuro = true;
            Close();
        }
    }
}

/*
 * Shows a warning title in a popup page and closes it through the popup navigation stack when its
 * button is clicked, while a static flag records whether the popup is currently on screen.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarningPopup : PopupPage
    {
        /// <summary>
        /// Static, so all instances share it: appearing sets it true and disappearing sets it
        /// false.
        /// </summary>
        public static bool IsOpened { get; set; }
        public WarningPopup()
        {
            InitializeComponent();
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

        private void CloseButton_Clicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it and get control back before the
        /// animated pop finishes.
        /// </summary>
        public async void Close()
        {
            await Navigation.PopPopupAsync(true);
        }

        public void SetMessage(string title, bool isCentered)
        {
            TitleLabel.Text = title;
            // When isCentered is false, the title is aligned to the start edge.
            TitleLabel.HorizontalTextAlignment = isCentered ? TextAlignment.Center : TextAlignment.Start;
        }
    }
}

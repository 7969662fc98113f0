using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    /// <summary>
    /// Popup with a message and a spinner, and no button: it stays until the code closes it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitingPopup : PopupPage
    {
        /// <summary>
        /// Static, so one flag is shared by every instance. It is set on appearing and cleared on
        /// disappearing.
        /// </summary>
        public static bool IsOpened { get; set; }

        public WaitingPopup()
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

        /// <summary>
        /// Pops the top popup, so any instance can close the one on screen.
        /// </summary>
        public async void Close()
        {
            await Navigation.PopPopupAsync(true);
        }

        public void DisplayPopup(string message)
        {
            TitleLabel.Text = message;
        }
    }
}

/*
 * A title bar control whose property setters push values straight into the named XAML elements:
 * title text, menu icon, alignment and help-button visibility. Each size change writes a font size
 * into the application-wide "TitleText" resource, scaled to the current width and orientation. The
 * menu button goes back when its icon is the back image and otherwise opens MainPage's slide menu.
 * The help button shows HelpText in a warning popup.
 */
using System;
using Telnorex.Commons;
using Telnorex.ViewModels;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitleBarView : ContentView
    {
        private bool _centerOfScreen;
        private string _titlePage;
        private string _image;
        private WarningPopupManagement _warningPopup;
        private bool _isHelpVisible;

        public TitleBarView()
        {
            InitializeComponent();
            BindingContext = new TitleBarViewModel(Navigation);
            _warningPopup = new WarningPopupManagement(Navigation);
            // Resizing and rotation both raise SizeChanged, so the title font is recomputed for
            // each new size.
            SizeChanged += OnPageSizeChanged;
        }

        public string TitlePage
        {
            get => _titlePage;
            set
            {
                _titlePage = value;
                TitleText.Text = _titlePage;
            }
        }

        public bool IsHelpVisible
        {
            get => _isHelpVisible;
            set
            {
                _isHelpVisible = value;
                ButtonInfo.IsVisible = _isHelpVisible;
            }
        }

        public string HelpText { get; set; }

        public string Image
        {
            get => _image;
            set
            {
                _image = value;
                ButtonMenu.Source = _image;
            }
        }

        public MenuContainerPage MainPage { get; set; }

        public bool CenterOfScreen
        {
            get => _centerOfScreen;
            set
            {
                _centerOfScreen = value;
                if (_centerOfScreen)
                    TitleText.HorizontalTextAlignment = TextAlignment.Center;
                else
                    TitleText.HorizontalTextAlignment = TextAlignment.Start;
            }
        }

        private void OnPageSizeChanged(object sender, EventArgs e)
        {
            double ratio;
            double normalDeviceSize;
            // The font scales linearly with width, 45 units at 800 wide in portrait and 30 at 1280
            // in landscape. For example, portrait Width 400 gives ratio 2 and size 22.5, and
            // landscape Width 640 gives ratio 2 and size 15.
            if (IsPortrait())
            {
                ratio = 800.0 / Width;
                normalDeviceSize = 45;
            }
            else
            {
                ratio = 1280.0 / Width;
                normalDeviceSize = 30;
            }

            // Caldabex ignores the width scaling and uses the platform's Medium label size with
            // 20-unit buttons.
            if (App.IsCaldabex)
            {
                // The resource is application-wide, so every element reading "TitleText" picks up
                // this value.
                Application.Current.Resources["TitleText"] =
                    Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                ButtonMenu.HeightRequest = 20;
                ButtonInfo.HeightRequest = 20;
            }
            else
                Application.Current.Resources["TitleText"] = normalDeviceSize / ratio;
        }

        private bool IsPortrait()
        {
            // A square area counts as portrait.
            return !(Width > Height);
        }

        private async void OnHamburgerClicked(object sender, EventArgs e)
        {
            var currentIcon = ButtonMenu.Source as FileImageSource;
            // A source that is not a FileImageSource casts to null and opens the menu, so MainPage
            // must be set before the button is tapped.
            if (currentIcon != null && currentIcon.File == Constants.ImageBackPath)
                await Navigation.PopAsync();
            else
                MainPage.ShowMenu();
        }

        private async void OnHelpClicked(object sender, EventArgs e)
        {
            // Null or empty help text makes the button do nothing.
            if(!string.IsNullOrEmpty(HelpText))
                await _warningPopup.Open(HelpText, false);
        }
    }
}

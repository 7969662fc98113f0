using Telnorex.Models;
using Telnorex.ViewModels;
using Telnorex.Views.Caldabex;
using Telnorex.Views.Shared;
using Telnorex.Views.Tablet;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    /// <summary>
    /// Popup that previews one advice: its title, its text, its thumbnail or video, and a cross
    /// that closes it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PreviewAdvicePopup : PopupPage
    {
        private PreviewAdvicePopupShared _previewAdvicePopupShared;

        public PreviewAdvicePopup(Advice advice)
        {
            InitializeComponent();
            // The chosen layout sits inside this popup, so it inherits this view model as its
            // binding context.
            BindingContext = new PreviewAdviceViewModel(Navigation, advice);
            AddPreviewAdvicePopup();
        }

        private void AddPreviewAdvicePopup()
        {
            if (App.IsCaldabex)
            {
                _previewAdvicePopupShared = new PreviewAdvicePopupCaldabex();
            }
            else
            {
                _previewAdvicePopupShared = new PreviewAdvicePopupTablet();
            }

            ContentView.Content = _previewAdvicePopupShared;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _previewAdvicePopupShared.OnDisappearing();
        }
    }
}

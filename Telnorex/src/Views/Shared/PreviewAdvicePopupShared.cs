using Xamarin.Forms;

namespace Telnorex.Views.Shared
{
    /// <summary>
    /// Base of the advice preview layouts. It sits inside PreviewAdvicePopup, so it is bound to
    /// the popup's PreviewAdviceViewModel.
    /// </summary>
    public abstract class PreviewAdvicePopupShared : ContentView
    {
        /// <summary>
        /// Called by the popup when it closes.
        /// </summary>
        public virtual void OnDisappearing()
        {
        }
    }
}

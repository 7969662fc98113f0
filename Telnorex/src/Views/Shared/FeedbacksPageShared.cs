using Xamarin.Forms;

namespace Telnorex.Views.Shared
{
    /// <summary>
    /// Base of the remarks layouts. It sits inside FeedbacksPage, so it is bound to the page's
    /// FeedbacksViewModel.
    /// </summary>
    public abstract class FeedbacksPageShared : ContentView
    {
    }
}

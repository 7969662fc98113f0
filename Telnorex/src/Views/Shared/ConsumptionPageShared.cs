using Telnorex.CustomControls;
using Xamarin.Forms;

namespace Telnorex.Views.Shared
{
    /// <summary>
    /// Base of the consumption (donut) layouts. It sits inside ConsumptionPage, which takes the
    /// layout's web view for its view model and calls OnAppearing each time it appears.
    /// </summary>
    public abstract class ConsumptionPageShared : ContentView
    {
        public abstract MyHybridWebView GetCustomWebView();

        public abstract void OnAppearing();
    }
}

using Telnorex.CustomControls;
using Xamarin.Forms;

namespace Telnorex.Views.Shared
{
    /// <summary>
    /// Base of the consumption details (combo) layouts, used by ConsumptionDetailsPage the same
    /// way as ConsumptionPageShared.
    /// </summary>
    public abstract class ConsumptionDetailsPageShared : ContentView
    {
        public abstract MyHybridWebView GetCustomWebView();

        public abstract void OnAppearing();
    }
}

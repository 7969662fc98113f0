using Xamarin.Forms;

namespace Telnorex.Views.Shared
{
    /// <summary>
    /// Base of the carbon footprint layouts. It sits inside CarbonFootprintPage, so it is bound to
    /// the page's CarbonFootprintViewModel.
    /// </summary>
    public abstract class CarbonFootprintPageShared : ContentView
    {
    }
}

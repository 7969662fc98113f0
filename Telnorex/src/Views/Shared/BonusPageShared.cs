using Xamarin.Forms;

namespace Telnorex.Views.Shared
{
    /// <summary>
    /// Base of the bonus layouts. It sits inside BonusPage, so it is bound to the page's
    /// BonusViewModel.
    /// </summary>
    public abstract class BonusPageShared : ContentView
    {
    }
}

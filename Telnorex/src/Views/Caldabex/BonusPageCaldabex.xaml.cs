using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views.Caldabex
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BonusPageCaldabex : Shared.BonusPageShared
    {
		public BonusPageCaldabex ()
		{
			InitializeComponent ();
            
            // Only messages from "HybridWebViewArea" are acted on; the argument string becomes the
            // web view's new content. The layout itself subscribes, so BonusPage can release it.
            MessagingCenter.Subscribe<string, string>(this, "Refresh", (sender, args) =>
            {
                // The sender is cast to string, so it must be that name.
                if ((string)sender != "HybridWebViewArea")
                    return;
                CustomWebView.LoadContent(args);
            });
		}
	}
}

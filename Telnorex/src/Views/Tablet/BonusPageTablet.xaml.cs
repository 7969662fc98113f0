using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telnorex.Views.Shared;
using Telnorex.CustomControls;

namespace Telnorex.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BonusPageTablet : BonusPageShared
    {
        public BonusPageTablet()
        {
            // This must run first so CustomWebView exists when the handler fires.
            InitializeComponent();
            
            // The layout itself subscribes, so BonusPage can release it.
            MessagingCenter.Subscribe<string, string>(this, "Refresh", (sender, args) => {
                // Only messages whose sender string equals "HybridWebViewArea" reload the view;
                // args carries the content to load.
                if (sender != "HybridWebViewArea") return;
                // Refresh the page here.
                CustomWebView.LoadContent(args);
            });

        }
    }
}

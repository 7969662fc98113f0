/*
 * Xamarin.Forms page built on the shared carbon footprint base, with its XAML compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views.Caldabex
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CarbonFootprintPageCaldabex : Shared.CarbonFootprintPageShared
	{
		public CarbonFootprintPageCaldabex()
		{
			// Builds the controls declared in the paired XAML markup.
			InitializeComponent();
		}
	}
}

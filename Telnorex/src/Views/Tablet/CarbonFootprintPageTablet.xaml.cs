/*
 * Tablet page subclassing CarbonFootprintPageShared whose constructor only loads its XAML-compiled
 * layout.
 */
using Telnorex.Views.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views.Tablet
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CarbonFootprintPageTablet : CarbonFootprintPageShared
	{

		public CarbonFootprintPageTablet()
		{
			// Builds the XAML-declared controls, so named elements exist only after this call.
			InitializeComponent();
		}

	}
}

/*
 * Code-behind for a XAML slide menu page that inherits SlideMenuShared, with its XAML compiled at
 * build time.
 */
using Telnorex.Views.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views.Caldabex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SlideMenuCaldabex : SlideMenuShared
    {
        public SlideMenuCaldabex()
        {
            // Builds the page from its compiled XAML; named elements are unset until this runs.
            InitializeComponent();
        }
    }
}

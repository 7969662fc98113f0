/*
 * Tablet layout of the slide menu: its constructor only loads the XAML markup declared for it.
 */
using Telnorex.Views.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SlideMenuTablet : SlideMenuShared
    {
        public SlideMenuTablet()
        {
            InitializeComponent();
        }
    }
}

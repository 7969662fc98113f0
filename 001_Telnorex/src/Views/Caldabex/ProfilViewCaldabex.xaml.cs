using Telnorex.Services;
using Telnorex.ViewModels.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telnorex.ViewModels.Enfant;
using Telnorex.Views.Enfant;
using Telnorex.Core.Helpers;
using Telnorex.Views.Shared;
using Telnorex.Core.Enums;

namespace Telnorex.Views.Caldabex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilViewCaldabex : ProfilViewShared
    {
        public ProfilViewCaldabex()
        {
            // Loads the compiled XAML, whose switch, tariff entries and pen taps bind to
            // BindingContext properties.
            InitializeComponent();
        }
    }
}

/*
 * Tablet variant of ProfilViewShared, with its XAML compiled at build time rather than parsed at
 * runtime.
 */
namespace Telnorex.Views.Tablet {
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ProfilViewTablet : global::Telnorex.Views.Shared.ProfilViewShared {
        public ProfilViewTablet() {
            // InitializeComponent builds the controls declared in the paired XAML, so named
            // elements stay null until it runs.
            this.InitializeComponent();
        }
    }
}

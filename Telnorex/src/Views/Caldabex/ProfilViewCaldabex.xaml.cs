/*
 * Code-behind that only loads its compiled XAML markup onto the ProfilViewShared base.
 */
using Telnorex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telnorex.Views.Shared;

namespace Telnorex.Views.Caldabex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilViewCaldabex : ProfilViewShared
    {
        public ProfilViewCaldabex()
        {
            // Builds the controls declared in the paired XAML file; skipping it leaves the view
            // empty.
            InitializeComponent();
        }
    }
}

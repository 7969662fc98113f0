using Telnorex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    /// <summary>
    /// Notification management tab of the settings: the intrusion level, and the notifications
    /// ignored on the home page, grouped by advice category, to re-enable.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManageView : ContentView
    {
        public ManageView()
        {
            InitializeComponent();
            BindingContext = new ManageViewModel(Navigation);
        }
    }
}

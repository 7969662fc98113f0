using System.Collections.ObjectModel;
using System.Windows.Input;
using Telnorex.Commons;
using Telnorex.Models;
using Telnorex.Views;
using Telnorex.Views.Caldabex;
using Telnorex.Views.Tablet;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    /// <summary>
    /// "Réglages": the profile tab (1) and the notification management tab (2); View holds the view
    /// of the open tab. Tab 0 is not shown by the page.
    /// </summary>
    public class SettingsMainViewModel : BaseViewModel
    {
        private View _view;

        public SettingsMainViewModel(INavigation navigation) : base(navigation)
        {
            Tabs = new ObservableCollection<ConsumptionTabItem>
            {
                new ConsumptionTabItem { IsOpenned = false },
                new ConsumptionTabItem { Name = "Profil", IsOpenned = false },
                new ConsumptionTabItem { Name = "Gestion des notifications", IsOpenned = false }
            };
            DoSelectedItemCommand("1");
        }

        public ObservableCollection<ConsumptionTabItem> Tabs { get; }

        public View View
        {
            get => _view;
            set
            {
                _view = value;
                RaisePropertyChanged(nameof(View));
            }
        }

        public ICommand OnSelectedItemCommand => new RelayCommand(DoSelectedItemCommand);

        /// <summary>
        /// The parameter is the tab index as a string: "1" profile (Caldabex or Tablet layout), "2"
        /// notification management.
        /// </summary>
        private void DoSelectedItemCommand(object param)
        {
            var index = int.Parse((string)param);
            for (var i = 0; i < Tabs.Count; i++)
            {
                Tabs[i].IsOpenned = i == index;
            }

            if (index == 2)
            {
                View = new ManageView();
            }
            else
            {
                View = App.IsCaldabex ? (View)new ProfilViewCaldabex() : new ProfilViewTablet();
            }
        }
    }
}

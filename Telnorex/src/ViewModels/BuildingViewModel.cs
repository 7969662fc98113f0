using System.Collections.ObjectModel;
using System.Windows.Input;
using Telnorex.Commons;
using Telnorex.Models;
using Telnorex.Views;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    /// <summary>
    /// "Mon bâtiment": two tabs, the explanation of the building and its environmental balance;
    /// View holds the view of the open tab.
    /// </summary>
    public class BuildingViewModel : BaseViewModel
    {
        private View _view;

        public BuildingViewModel(INavigation navigation, TitleBarView titleBar) : base(navigation)
        {
            Tabs = new ObservableCollection<ConsumptionTabItem>
            {
                new ConsumptionTabItem { Name = "Le bâtiment", IsOpenned = true },
                new ConsumptionTabItem { Name = "Bilan environnemental", IsOpenned = false }
            };
            View = new ExplanationView();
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
        /// The parameter is the tab index as a string: "0" explanation, "1" environmental balance.
        /// </summary>
        private void DoSelectedItemCommand(object param)
        {
            var index = int.Parse((string)param);
            for (var i = 0; i < Tabs.Count; i++)
            {
                Tabs[i].IsOpenned = i == index;
            }

            View = index == 0 ? (View)new ExplanationView() : new EnvironmentalBalanceView();
        }
    }
}

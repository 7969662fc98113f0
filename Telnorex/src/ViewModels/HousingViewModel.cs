using System.Windows.Input;
using Telnorex.Commons;
using Telnorex.Views;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    /// <summary>
    /// View model of the "Mon logement" hub: each of its four tiles opens one page.
    /// </summary>
    public class HousingViewModel : BaseViewModel
    {
        private ICommand _goToStatesPageCommand;
        private ICommand _goToConsumptionPageCommand;
        private ICommand _goToBonusPageCommand;
        private ICommand _goToRecyclingPageCommand;

        public HousingViewModel(INavigation navigation) : base(navigation)
        {
        }

        public ICommand GoToStatesPageCommand => _goToStatesPageCommand ?? (_goToStatesPageCommand = new RelayCommand(param => GoToSpecificPage(new StatesPage())));

        public ICommand GoToConsumptionPageCommand => _goToConsumptionPageCommand ?? (_goToConsumptionPageCommand = new RelayCommand(param => GoToSpecificPage(new ConsumptionPage())));

        public ICommand GoToBonusPageCommand => _goToBonusPageCommand ?? (_goToBonusPageCommand = new RelayCommand(param => GoToSpecificPage(new BonusPage())));

        /// <summary>
        /// The "Empreinte carbonne" tile (recycling icon) opens the carbon footprint page.
        /// </summary>
        public ICommand GoToRecyclingPageCommand => _goToRecyclingPageCommand ?? (_goToRecyclingPageCommand = new RelayCommand(param => GoToSpecificPage(new CarbonFootprintPage())));
    }
}

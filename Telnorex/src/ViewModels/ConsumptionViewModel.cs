using System.Windows.Input;
using Telnorex.Commons;
using Telnorex.CustomControls;
using Telnorex.Services;
using Telnorex.Views;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
	/// <summary>
	/// Consumption page (donut): the base's tabs, charts and kWh/€ switch, plus the drill-down to
	/// the details of a source, the link to the advices and the pull-to-refresh download.
	/// </summary>
	public class ConsumptionViewModel : BaseTabViewModel
	{
		private readonly SolsatraService _solsatraService;

		public ConsumptionViewModel(INavigation navigation, MyHybridWebView hybridWebView, string chartType) : base(navigation, hybridWebView, chartType)
		{
			_solsatraService = new SolsatraService();

			// A click on a slice of the donut sends the source's display name; its details open.
			hybridWebView.RegisterAction(data => Device.BeginInvokeOnMainThread(() => GoToSpecificPage(new ConsumptionDetailsPage(data))));
		}

		public bool IsBusy
		{
			get => _isBusy;
			set
			{
				_isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}

		private bool _isBusy;

		#region RefreshCommand

		public ICommand RefreshCommand
		{
			get { return _refreshCommand ?? (_refreshCommand = new RelayCommand(DoRefreshCommand)); }
		}

		private ICommand _refreshCommand;

		/// <summary>
		/// Downloads all the aggregated data again, then redraws from it.
		/// </summary>
		private async void DoRefreshCommand(object param)
		{
			IsBusy = true;
			await _solsatraService.GetConsumptionData();
			IsBusy = false;
			Initialize();
		}

		#endregion

		#region GoToAdvicePageCommand

		public ICommand GoToAdvicePageCommand
		{
			get { return _goToAdvicePageCommand ?? (_goToAdvicePageCommand = new RelayCommand(DoGoToAdvicePageCommand)); }
		}

		private ICommand _goToAdvicePageCommand;

		private void DoGoToAdvicePageCommand(object param)
		{
			GoToSpecificPage(new AdvicesPage());
		}

		#endregion
	}
}

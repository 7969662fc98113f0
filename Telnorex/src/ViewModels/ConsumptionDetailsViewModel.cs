using System.Collections.Generic;
using Telnorex.CustomControls;
using Telnorex.Services;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
	/// <summary>
	/// Consumption details page (combo): the base's tabs, charts and kWh/€ switch for the source
	/// chosen in the picker.
	/// </summary>
	public class ConsumptionDetailsViewModel : BaseTabViewModel
	{
		public ConsumptionDetailsViewModel(INavigation navigation, MyHybridWebView hybridWebView, string chartType, string sourceType) : base(navigation, hybridWebView, chartType)
		{
			// "Tout" and the display names of the stored sources.
			Sources = new SolsatraService().GetSourcesToDisplay();
			// The donut sends the display name of the clicked source, which is selected at once.
			SelectedSource = sourceType;
		}

		public List<string> Sources
		{
			get => _sources;
			set
			{
				_sources = value;
				RaisePropertyChanged("Sources");
			}
		}

		private List<string> _sources;
	}
}

using System;
using System.Globalization;
using System.Linq;
using Telnorex.Commons;
using Telnorex.Services;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    /// <summary>
    /// Carbon footprint page: the CO2 the household avoids in a year (the saved
    /// data_economies_batiment_co2 value, scaled to kg as on the home page) and its equivalents in
    /// kilometres by car and in trees, with a bar chart of it.
    /// </summary>
    public class CarbonFootprintViewModel : BaseViewModel
    {
        /// <summary>
        /// kg of CO2 given off per kilometre by an average car.
        /// </summary>
        private const double KgCo2ParKm = 0.12;

        /// <summary>
        /// kg of CO2 taken in by one tree in a year.
        /// </summary>
        private const double KgCo2ParArbre = 25;

        private readonly SolsatraService _solsatraService;
        private readonly StringFromHtmlFileService _stringFromHtmlFileService;

        public CarbonFootprintViewModel(INavigation navigation) : base(navigation)
        {
            _solsatraService = new SolsatraService();
            _stringFromHtmlFileService = new StringFromHtmlFileService();

            // While the instant data downloads, the spinner shows and the figures wait for it.
            if (Constants.IsServiceInstantaneousRunning)
            {
                IsLoading = true;
                MessagingCenter.Subscribe<string, bool>(this, "FinishLoading", (sender, args) =>
                {
                    if (sender != "Instantaneous" || !args)
                    {
                        return;
                    }

                    MessagingCenter.Unsubscribe<string, bool>(this, "FinishLoading");
                    IsLoading = false;
                    GetSolsatraData();
                });
            }
            else
            {
                GetSolsatraData();
            }
        }

        private void GetSolsatraData()
        {
            var co2 = _solsatraService.GetSavedCarbonFootprintInstantaneous()
                .FirstOrDefault(i => i.SensorId.Contains("data_economies_batiment_co2"))?.Value;
            if (string.IsNullOrEmpty(co2))
            {
                return;
            }

            var kg = Math.Abs(Math.Round(double.Parse(co2, CultureInfo.InvariantCulture) * 1000, 0));
            EconomiesCoDeux = kg.ToString(CultureInfo.InvariantCulture);
            EconomiesKm = Math.Round(kg / KgCo2ParKm).ToString(CultureInfo.InvariantCulture);
            EconomiesArbres = Math.Round(kg / KgCo2ParArbre).ToString(CultureInfo.InvariantCulture);
            HtmlContent = _stringFromHtmlFileService.CreateCompleteFileContent(
                $"[\"kg CO2 évités par an\", {EconomiesCoDeux}]", kg, "Combo", false);
        }

        #region Properties

        public string EconomiesCoDeux
        {
            get => _economiesCoDeux;
            set
            {
                _economiesCoDeux = value;
                RaisePropertyChanged(nameof(EconomiesCoDeux));
            }
        }

        private string _economiesCoDeux;

        public string EconomiesKm
        {
            get => _economiesKm;
            set
            {
                _economiesKm = value;
                RaisePropertyChanged(nameof(EconomiesKm));
            }
        }

        private string _economiesKm;

        public string EconomiesArbres
        {
            get => _economiesArbres;
            set
            {
                _economiesArbres = value;
                RaisePropertyChanged(nameof(EconomiesArbres));
            }
        }

        private string _economiesArbres;

        /// <summary>
        /// The chart page, shown by the web view bound to it.
        /// </summary>
        public string HtmlContent
        {
            get => _htmlContent;
            set
            {
                _htmlContent = value;
                RaisePropertyChanged(nameof(HtmlContent));
            }
        }

        private string _htmlContent;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        private bool _isLoading;

        #endregion
    }
}

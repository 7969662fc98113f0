/*
 * Backs the bonus screen by reading saved bonus sensor readings and exposing the savings amount
 * and next-tier progression as bindable properties. It also builds an HTML area chart of the bonus
 * and sends it through MessagingCenter to the web view. If the instantaneous-data service is still
 * running, this work waits until the service signals completion. The chart's axis ticks come from
 * Constants.MaxPrime split into four equal ranges, and a command opens the consumption page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Services;
using Telnorex.Views;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    public class BonusViewModel : BaseViewModel
    {
        private readonly SolsatraService _solsatraService;
        private readonly StringFromHtmlFileService _stringFromHtmlFileService;

        public BonusViewModel(INavigation navigation) : base(navigation)
        {
            _solsatraService = new SolsatraService();
            _stringFromHtmlFileService = new StringFromHtmlFileService();
        }
        
        /// <summary>
        /// Unsubscribing before subscribing stops repeated appearances from stacking handlers, so
        /// the chart is built once per completion message; a message from another sender, or one
        /// carrying false, leaves IsLoading true.
        /// </summary>
        public void OnAppearing()
        {
            if (Constants.IsServiceInstantaneousRunning)
            {
                IsLoading = true;
                MessagingCenter.Unsubscribe<string, bool>("Instantaneous", "FinishLoading");
                MessagingCenter.Subscribe<string,bool>("Instantaneous","FinishLoading", (sender, args) =>
                {
                    if(sender != "Instantaneous")
                        return;
                    if (args)
                    {
                        IsLoading = false;
                        GenerateChart();
                    }
                }, null);
            }
            else
            {
                IsLoading = false;
                GenerateChart();
            }
            
        }
        
        /// <summary>
        /// Each value is found by a substring match on SensorId and parsed with the invariant
        /// culture, so stored values must use a dot as decimal separator; with no saved entries,
        /// the properties and chart stay unchanged.
        /// </summary>
        private void GenerateChart()
        {
            Image= "BonusChart";
            List<BonusInstantaneousEntity> instantaneous = _solsatraService.GetSavedBonusInstantaneous();
            if (instantaneous?.Count > 0)
            {
                var economie = double.Parse(instantaneous.FirstOrDefault(i => i.SensorId.Contains("data_economies_euros")).Value, CultureInfo.InvariantCulture);
                // Math.Round's default midpoint rounding goes to even, so 12.6 becomes "13" but
                // 2.5 becomes "2".
                Economie = Math.Round(economie).ToString();
                ProgressionPalier = instantaneous.FirstOrDefault(i => i.SensorId.Contains("data_consommation_prochainpalier")).Value;
                var bonus = double.Parse(instantaneous.FirstOrDefault(i => i.SensorId.Contains("data_bonus_euros")).Value, CultureInfo.InvariantCulture);
                PercentStage = CalculatePercentStage(bonus);
                // The bonus is formatted with the current culture and any comma is turned into a
                // dot, so 12,5 under a comma-decimal culture enters the chart's data row as 12.5.
                var htmlContent = _stringFromHtmlFileService.CreateCompleteFileContent(
                    $"['', {bonus.ToString().Replace(",", ".")}]", 0d, "Area", false);
                htmlContent = htmlContent.Replace("TICKSAREMPLACER", GetTicks());
                htmlContent = htmlContent.Replace("VALEURMAXAREMPLACER", Constants.MaxPrime.ToString());
                // The finished page goes out on the Refresh message with HybridWebViewArea as
                // sender.
                MessagingCenter.Send("HybridWebViewArea", "Refresh", htmlContent);
            }
        }

        /// <summary>
        /// Returns five integer bounds from zero spaced by MaxPrime / 4, e.g. 1000 gives 0, 250,
        /// 500, 750, 1000; integer division can cut the top short, as 1002 still steps by 250 and
        /// ends at 1000.
        /// </summary>
        private List<int> GetStages()
        {
            var result = new List<int>();
            var range = Constants.MaxPrime / 4;
            var initValue = 0;
            for (var i = 0; i < 5; i++)
            {
                result.Add(initValue);
                initValue += range;
            }
            return result;
        }

        /// <summary>
        /// Replaces the last stage with MaxPrime itself so the top tick matches the axis maximum:
        /// 1002 yields [0,250,500,750,1002].
        /// </summary>
        private string GetTicks()
        {
            var stages = GetStages();
            var ticks = "[";
            for (int i = 0; i < stages.Count; i++)
            {
                if (i == stages.Count - 1)
                    ticks += Constants.MaxPrime;
                else
                    ticks += $"{stages.ElementAt(i)},";
            }
            ticks += "]";
            return ticks;
        }
        
        private int CalculatePercentStage(double bonus)
        {
            return 0;
        }

        private int _percentStage;

        public int PercentStage
        {
            get => _percentStage;
            set
            {
                _percentStage = value;
                RaisePropertyChanged(nameof(PercentStage));
            }
        }

        private bool _isStageVisible;
        public bool IsStageVisible
        {
            get => _isStageVisible;
            set
            {
                _isStageVisible = value;
                RaisePropertyChanged(nameof(IsStageVisible));
            }
        }
        
        private string _economie;
        public string Economie
        {
            get => _economie;
            set
            {
                _economie = value;
                RaisePropertyChanged(nameof(Economie));
            }
        }
        
        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        private string _htmlContent;
        public string HtmlContent
        {
            get => _htmlContent;
            set
            {
                _htmlContent = value;
                RaisePropertyChanged(nameof(HtmlContent));
            }
        }

        private ICommand _goToConsumptionPageCommand;

        public ICommand GoToConsumptionPageCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                _goToConsumptionPageCommand = _goToConsumptionPageCommand ?? new RelayCommand(DoGoToConsumptionPageCommand);
                return _goToConsumptionPageCommand;
            }
        }

        void DoGoToConsumptionPageCommand(object param)
        {
            GoToSpecificPage(new ConsumptionPage());
        }

        private string _image;

        public string Image
        {
            get => _image;
            set
            {
                _image = value;
                RaisePropertyChanged(nameof(Image));
            }
        }

        private string _progressionPalier;

        public string ProgressionPalier
        {
            get => _progressionPalier;
            set
            {
                // Unlike the other setters here, this one notifies only when the value actually
                // changes.
                if (value != _progressionPalier)
                {
                    _progressionPalier = value;
                    RaisePropertyChanged(nameof(ProgressionPalier));
                }
            }
        }
    }
}

using System;
using System.Globalization;
using System.Windows.Input;
using Telnorex.Commons;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    /// <summary>
    /// Profile tab of the settings: household size (Tablet only), the mascot animation switch and
    /// the two tariffs. Each value is written to Settings as soon as it changes. The tariffs are
    /// typed and shown in cents of euro per kWh and stored in euros per kWh, the unit the € charts
    /// multiply by.
    /// </summary>
    public class ProfilViewModel : BaseViewModel
    {
        private int _nbParent;
        private int _nbChild;
        private bool _animationState;
        private double _energy;
        private double _urban;
        private string _energyValue;
        private string _urbanValue;

        public ProfilViewModel(INavigation navigation) : base(navigation)
        {
            _nbParent = Settings.AccountNbParentSettings;
            _nbChild = Settings.AccountNbChildSettings;
            _animationState = Settings.AccountAnimationSettings;
            _energy = Math.Round(Settings.AccountEnergySettings * 100, 2);
            _urban = Math.Round(Settings.AccountUrbanSettings * 100, 2);
        }

        #region Household

        public int NbParent
        {
            get => _nbParent;
            set
            {
                _nbParent = value;
                Settings.AccountNbParentSettings = value;
                RaisePropertyChanged(nameof(NbParent));
            }
        }

        public int NbChild
        {
            get => _nbChild;
            set
            {
                _nbChild = value;
                Settings.AccountNbChildSettings = value;
                RaisePropertyChanged(nameof(NbChild));
            }
        }

        public ICommand IncreaseNbParentCommand => new Command(() => NbParent++);

        public ICommand DecreaseNbParentCommand => new Command(() => NbParent = Math.Max(0, NbParent - 1));

        public ICommand IncreaseNbChildCommand => new Command(() => NbChild++);

        public ICommand DecreaseNbChildCommand => new Command(() => NbChild = Math.Max(0, NbChild - 1));

        #endregion

        /// <summary>
        /// Turns the mascot animation of the home page on or off.
        /// </summary>
        public bool AnimationState
        {
            get => _animationState;
            set
            {
                _animationState = value;
                Settings.AccountAnimationSettings = value;
                RaisePropertyChanged(nameof(AnimationState));
            }
        }

        #region Tariffs

        /// <summary>
        /// Energy tariff in use, in cents per kWh.
        /// </summary>
        public double Energy
        {
            get => _energy;
            set
            {
                _energy = value;
                RaisePropertyChanged(nameof(Energy));
            }
        }

        /// <summary>
        /// Urban heating tariff in use, in cents per kWh.
        /// </summary>
        public double Urban
        {
            get => _urban;
            set
            {
                _urban = value;
                RaisePropertyChanged(nameof(Urban));
            }
        }

        /// <summary>
        /// Text of the energy tariff entry, taken by the pen button.
        /// </summary>
        public string EnergyValue
        {
            get => _energyValue;
            set
            {
                _energyValue = value;
                RaisePropertyChanged(nameof(EnergyValue));
            }
        }

        public string UrbanValue
        {
            get => _urbanValue;
            set
            {
                _urbanValue = value;
                RaisePropertyChanged(nameof(UrbanValue));
            }
        }

        public ICommand ValidEnergyCommand => new Command(() =>
        {
            if (TryParseCents(EnergyValue, out var cents))
            {
                Settings.AccountEnergySettings = cents / 100;
                Energy = cents;
                EnergyValue = string.Empty;
            }
        });

        public ICommand ValidUrbanCommand => new Command(() =>
        {
            if (TryParseCents(UrbanValue, out var cents))
            {
                Settings.AccountUrbanSettings = cents / 100;
                Urban = cents;
                UrbanValue = string.Empty;
            }
        });

        /// <summary>
        /// Reads a tariff typed with a comma or a point; an empty or unreadable entry changes
        /// nothing.
        /// </summary>
        private static bool TryParseCents(string text, out double cents)
        {
            return double.TryParse(text?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out cents);
        }

        #endregion
    }
}

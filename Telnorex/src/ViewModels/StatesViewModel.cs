/*
 * Shows the home's state on a screen: lights, shutters, the main room and other rooms'
 * temperatures, and presence, refreshed in a loop that OnAppearing starts and StopDataLoop
 * cancels. Each cycle calls SolsatraService in order: lights, shutters, temperature, then
 * presence. It writes the results into bound properties, which raise change events, and then
 * stamps the refresh time. Missing data for temperature or presence falls back to placeholder
 * texts. Any exception is logged and ends that cycle's updates.
 */
using Telnorex.Business.Database;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models;
using Telnorex.Services;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    public class StatesViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced on every OnAppearing, so StopDataLoop cancels only the most recent loop.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        #region Fields
        private int _carouselPosition;
        private ObservableCollection<Room> _rooms;
        private string _shuttersValue, _lightsValue;
        private string _selectedRoomValue, _selectedRoomInfoText;
        private string _presenceValue, _presenceInfoText;
        private string _mainRoomValue, _mainRoomInfoText;
        private Color _presenceColor;
        private string _refreshDateTime;
        #endregion

        #region Constructor
        public StatesViewModel(INavigation navigation) : base(navigation)
        {
        }
        #endregion

        #region Methods

        public void OnAppearing()
        {
            // A new token source is made on every start, before the loop runs, so StopDataLoop
            // always has one to cancel, and each loop keeps the token it started with.
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;
            // Started on the main thread, so each fetch sets the bound values and the rooms there.
            Device.BeginInvokeOnMainThread(() => {
                 GetDataInLoop(Constants.MillisecondsDelayToRefreshState, cancellationToken);
             });
        }

        /// <summary>
        /// Cancellation is checked only after each delay, so after StopDataLoop the loop ends once
        /// the current delay runs out, without another fetch.
        /// </summary>
        private async void GetDataInLoop(int millisecondsDelay, CancellationToken cancellationToken)
        {
            do
            {
              GetSolsatraData();
              // The "G" format uses the current culture's general date and time pattern.
              RefreshDateTime = $"Dernière mise à jour {DateTime.Now.ToString("G")}";
              await Task.Delay(millisecondsDelay);
            } while (!cancellationToken.IsCancellationRequested);
        }

        /// <summary>
        /// Stops the loop started by the last OnAppearing.
        /// </summary>
        public void StopDataLoop()
        {
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// One try block covers all steps, so if shutters fail, lights keep their new value while
        /// temperatures and presence keep the previous cycle's values.
        /// </summary>
        private async void GetSolsatraData()
        {
            try
            {
                var solsatraService = new SolsatraService();

                LightsValue = await solsatraService.GetLightsToString();

                ShuttersValue = await solsatraService.GetShuttersToString();

                Result mainRoom;
                var instantaneousRoomsValues = await solsatraService.GetInstantByType("temperature");
                if (instantaneousRoomsValues != null)
                {
                    // Both sides are lower-cased, so the match with Constants.MainRoom ignores
                    // case.
                    mainRoom = instantaneousRoomsValues.Instantaneous.Results
                        .FirstOrDefault(r => r.Room.ToLower() == Constants.MainRoom.ToLower());

                    if(mainRoom != null)
                    {
                        // The StringComparison overload replaces livingroom in any case, and
                        // FirstCharToUpper then capitalizes other names, so kitchen becomes
                        // Kitchen.
                        MainRoomInfoText = FirstCharToUpper(mainRoom.Room.Replace("livingroom", "Pièce à vivre", StringComparison.OrdinalIgnoreCase));
                        // Parsed with the invariant culture, so "21.56" reads as 21.56 on any
                        // device. It is rounded to 21.6, and ToString then formats it in the
                        // current culture.
                        var value = double.Parse(mainRoom.Value, CultureInfo.InvariantCulture);
                        MainRoomValue =  Math.Round(value, 1).ToString();
                    }
                    else
                    {
                        MainRoomInfoText = "Inconnu";
                        MainRoomValue = "?";
                    }
                   
                    // A new collection is assigned each cycle instead of clearing the old one, so
                    // bindings get one Rooms change event.
                    Rooms = new ObservableCollection<Room>();
                    foreach (var result in instantaneousRoomsValues.Instantaneous.Results)
                    {
                        string currentRoomLowerCase = result.Room.ToLower();
                        // Skips the main and common rooms, and any room whose value is empty or
                        // "off", so double.Parse only sees values that have content.
                        if (currentRoomLowerCase != Constants.MainRoom.ToLower() 
                            && currentRoomLowerCase != Constants.CommonRoom.ToLower() 
                            && !string.IsNullOrEmpty(result.Value)
                            && result.Value != "off")
                        {
                            var value = double.Parse(result.Value, CultureInfo.InvariantCulture);
                            Rooms.Add(new Room()
                            {
                                Temperature = Math.Round(value, 1).ToString(),
                                RoomName = result.Room.Replace("bedroom", "Chambre ")
                            });
                        }
                    }
                }
                else
                {
                    MainRoomInfoText = "Inconnu";
                    MainRoomValue = "?";
                    Rooms = new ObservableCollection<Room>
                    {
                        new Room()
                        {
                            Temperature = "?",
                            RoomName = "Inconnu"
                        }
                    };
                }

                var presence = await solsatraService.GetInstantByType("presence");
                if (presence != null)
                {
                    // Only the first result is read; any value other than "yes" counts as absent.
                    if (presence.Instantaneous.Results[0].Value == "yes")
                    {
                        PresenceValue = "Présence";
                        PresenceInfoText = "dans le domicile";
                        // Colors come from application resources by key, so GreenColor and
                        // OrangeColor must be defined there.
                        PresenceColor = (Color)Application.Current.Resources["GreenColor"];
                    }
                    else
                    {
                        PresenceValue = "Absent";
                        PresenceInfoText = "dans le domicile";
                        PresenceColor = (Color)Application.Current.Resources["OrangeColor"];
                    }
                }
                else
                {
                    // When presence data is missing, the presence fields are reset, as the main-room
                    // fields are when temperatures are missing.
                    PresenceInfoText = "Inconnu";
                    PresenceValue = "?";
                }

                solsatraService = null;
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Null or empty input returns an empty string; otherwise only the first character is
        /// upper-cased, using the current culture.
        /// </summary>
        private string FirstCharToUpper(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;
            return char.ToUpper(input[0]).ToString() + input.Substring(1);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Every setter here raises its change event on each assignment, even when the value is the
        /// same.
        /// </summary>
        public int CarouselPosition
        {
            get
            {
                return _carouselPosition;
            }
            set
            {
                _carouselPosition = value;
                RaisePropertyChanged(nameof(CarouselPosition));
            }
        }

        public ObservableCollection<Room> Rooms
        {
            get
            {
                return _rooms;
            }
            set
            {
                _rooms = value;
                RaisePropertyChanged(nameof(Rooms));
            }
        }

        public string ShuttersValue
        {
            get
            {
                return _shuttersValue;
            }
            set
            {
                _shuttersValue = value;
                RaisePropertyChanged(nameof(ShuttersValue));
            }
        }

        public string LightsValue
        {
            get
            {
                return _lightsValue;
            }
            set
            {
                _lightsValue = value;
                RaisePropertyChanged(nameof(LightsValue));
            }
        }

        public string SelectedRoomValue
        {
            get
            {
                return _selectedRoomValue;
            }
            set
            {
                _selectedRoomValue = value;
                RaisePropertyChanged(nameof(SelectedRoomValue));
            }
        }

        public string SelectedRoomInfoText
        {
            get
            {
                return _selectedRoomInfoText;
            }
            set
            {
                _selectedRoomInfoText = value;
                RaisePropertyChanged(nameof(SelectedRoomInfoText));
            }
        }

        public string PresenceValue
        {
            get
            {
                return _presenceValue;
            }
            set
            {
                _presenceValue = value;
                RaisePropertyChanged(nameof(PresenceValue));
            }
        }

        public string PresenceInfoText
        {
            get
            {
                return _presenceInfoText;
            }
            set
            {
                _presenceInfoText = value;
                RaisePropertyChanged(nameof(PresenceInfoText));
            }
        }

        public string MainRoomValue
        {
            get
            {
                return _mainRoomValue;
            }
            set
            {
                _mainRoomValue = value;
                RaisePropertyChanged(nameof(MainRoomValue));
            }
        }

        public string MainRoomInfoText
        {
            get
            {
                return _mainRoomInfoText;
            }
            set
            {
                _mainRoomInfoText = value;
                RaisePropertyChanged(nameof(MainRoomInfoText));
            }
        }

        public Color PresenceColor
        {
            get
            {
                return _presenceColor;
            }
            set
            {
                _presenceColor = value;
                RaisePropertyChanged(nameof(PresenceColor));
            }
        }

        public string RefreshDateTime
        {
            get
            {
                return _refreshDateTime;
            }
            set
            {
                _refreshDateTime = value;
                RaisePropertyChanged(nameof(RefreshDateTime));
            }
        }
        #endregion
    }
}

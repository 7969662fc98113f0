using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telnorex.Business.Database;
using Telnorex.Commons;
using Telnorex.CustomControls;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Interfaces;
using Telnorex.Models;
using Telnorex.Services;
using Telnorex.Views;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    /// <summary>
    /// View model of the home dashboard. It shows the stored home values at once and each new set
    /// the background sync sends, starts that sync, closes the first download's waiting popup,
    /// keeps the mascot clips in step with the server and plays them, and shows the coach
    /// notifications on the orange tile.
    /// </summary>
    public class HomeViewModel : BaseViewModel
    {
        private const string NoNotificationText = "Aucune notification";

        private readonly VideoCustom _videoPlayer;
        private readonly AnimationManagerService _animationManagerService;
        private readonly DatabaseManagerService _databaseManagerService;
        private readonly WaitingPopupManagement _waitingPopup;
        private HomeEntity _homeData;
        private NotificationEntity _notification;
        private string _notificationText = NoNotificationText;
        private bool _isNotificationVisible;
        private bool _isAdviceLinked;
        private bool _isAppearing;
        private bool _isAnimationPlaying;
        private int _finishedClips;
        private int _lastTransitionId;
        private PlayingAnimationType _playingAnimationType;
        private ICommand _goToBonusPageCommand;
        private ICommand _goToConsumptionPageCommand;
        private ICommand _readNotificationCommand;
        private ICommand _ignoreNotificationCommand;
        private ICommand _openAdviceCommand;

        public HomeViewModel(INavigation navigation, VideoCustom videoPlayer) : base(navigation)
        {
            _videoPlayer = videoPlayer;
            _animationManagerService = new AnimationManagerService();
            _databaseManagerService = new DatabaseManagerService();
            _waitingPopup = new WaitingPopupManagement(navigation, "Téléchargement des données...");

            HomeData = new SolsatraService().GetSavedHomeData();

            // Subscribed with this view model as subscriber, so the subscriptions go with it.
            MessagingCenter.Subscribe<string, HomeEntity>(this, "Refresh", (sender, homeEntity) =>
            {
                // A failed refresh sends null: the values on screen are kept.
                if (sender != "Home" || homeEntity == null)
                    return;
                Device.BeginInvokeOnMainThread(() => HomeData = homeEntity);
            });
            MessagingCenter.Subscribe<string, bool>(this, "Downloaded", (sender, isDownloaded) =>
            {
                if (sender != "AllData")
                    return;
                Device.BeginInvokeOnMainThread(_waitingPopup.Close);
            });
            MessagingCenter.Subscribe<string, Notification>(this, "Received", (sender, notification) =>
            {
                if (sender != "Notification")
                    return;
                Device.BeginInvokeOnMainThread(LoadNotification);
            });

            // The mascot starts in OnAppearing, once the player's renderer follows its source.
            _videoPlayer.FinishedPlaying += OnClipFinished;
            Initialize();
        }

        #region Properties

        public HomeEntity HomeData
        {
            get => _homeData;
            set
            {
                _homeData = value;
                RaisePropertyChanged(nameof(HomeData));
            }
        }

        public string NotificationText
        {
            get => _notificationText;
            set
            {
                _notificationText = value;
                RaisePropertyChanged(nameof(NotificationText));
            }
        }

        /// <summary>
        /// True while a notification is on the tile, which shows its buttons.
        /// </summary>
        public bool IsNotificationVisible
        {
            get => _isNotificationVisible;
            set
            {
                _isNotificationVisible = value;
                RaisePropertyChanged(nameof(IsNotificationVisible));
            }
        }

        public bool IsAdviceLinked
        {
            get => _isAdviceLinked;
            set
            {
                _isAdviceLinked = value;
                RaisePropertyChanged(nameof(IsAdviceLinked));
            }
        }

        public ICommand GoToBonusPageCommand => _goToBonusPageCommand ?? (_goToBonusPageCommand = new RelayCommand(param => GoToSpecificPage(new BonusPage())));

        public ICommand GoToConsumptionPageCommand => _goToConsumptionPageCommand ?? (_goToConsumptionPageCommand = new RelayCommand(param => GoToSpecificPage(new ConsumptionPage())));

        /// <summary>
        /// "OK": the notification is read and leaves the tile.
        /// </summary>
        public ICommand ReadNotificationCommand => _readNotificationCommand ?? (_readNotificationCommand = new RelayCommand(param => CloseNotification(false)));

        /// <summary>
        /// "Ne plus afficher": the notification is ignored, and so are the later ones of its
        /// advice, until it is enabled again in the settings.
        /// </summary>
        public ICommand IgnoreNotificationCommand => _ignoreNotificationCommand ?? (_ignoreNotificationCommand = new RelayCommand(param => CloseNotification(true)));

        public ICommand OpenAdviceCommand => _openAdviceCommand ?? (_openAdviceCommand = new RelayCommand(DoOpenAdviceCommand));

        #endregion

        #region Page life

        public void OnAppearing()
        {
            _isAppearing = true;
            LoadNotification();
            StartAnimation();
        }

        public void OnDisappearing()
        {
            _isAppearing = false;
            StopAnimation();
        }

        /// <summary>
        /// A start with a saved login has no token yet, so it logs in again first; then the
        /// background sync starts and the mascot clips are brought in step with the server.
        /// </summary>
        private async void Initialize()
        {
            try
            {
                var solsatraService = new SolsatraService();
                if (Constants.LoginToken == null)
                    await solsatraService.Login();

                // The token registration at a refresh may have gone before the login: it is sent
                // again now that the tokens are there.
                var firebaseService = DependencyService.Get<IFirebaseService>();
                if (firebaseService != null && firebaseService.CheckGoogleServices())
                    DependencyService.Get<INotificationService>().SendRegistrationToServer(firebaseService.GetFirebaseToken());

                BackgroundService.StartPolling();

                // A playlist started while the clips were coming in may lack some of them: it is
                // started again once they are all there.
                if (await Task.Run(() => DownloadAnimations(solsatraService)) && _isAppearing)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        StopAnimation();
                        StartAnimation();
                    });
            }
            catch (Exception e)
            {
                DependencyService.Get<ILogService>().WriteLog(e.ToString());
            }
        }

        #endregion

        #region Mascot

        /// <summary>
        /// When the server's clips differ from the stored ones, the old ones are gone and every
        /// clip is downloaded again; the downloader stores each one once its file is written.
        /// Returns true when clips were downloaded.
        /// </summary>
        private async Task<bool> DownloadAnimations(SolsatraService solsatraService)
        {
            var animationRootObject = await solsatraService.GetAnimations();
            var animations = animationRootObject?.Animations;
            if (animations == null || animations.Count == 0 || !_animationManagerService.CheckDifferenceAnimations(animations))
                return false;

            var downloader = DependencyService.Get<IDownloader>();
            foreach (var animation in animations)
                downloader.DownloadFromUrl(animation);
            return true;
        }

        /// <summary>
        /// Starts the first playlist (intro, appearance, then the default clips of its pose) when
        /// the animation setting is on and the clips are there.
        /// </summary>
        private void StartAnimation()
        {
            if (_isAnimationPlaying || !Settings.AccountAnimationSettings)
                return;

            try
            {
                _playingAnimationType = _isNotificationVisible ? PlayingAnimationType.BeginNotification : PlayingAnimationType.Normal;
                var playlist = _animationManagerService.GetFirstAnimations();
                // A player left from before is released first, so the playlist starts on a fresh
                // one.
                _videoPlayer.RemoveVideo();
                Play(playlist);
                _isAnimationPlaying = true;
            }
            catch (Exception e)
            {
                // No intro clip is stored yet: the mascot starts once the clips are downloaded.
                DependencyService.Get<ILogService>().WriteLog(e.ToString());
            }
        }

        private void StopAnimation()
        {
            if (!_isAnimationPlaying)
                return;
            _isAnimationPlaying = false;
            _videoPlayer.RemoveVideo();
        }

        private void Play(ObservableCollection<string> playlist)
        {
            _finishedClips = 0;
            // The last clip is the transition of the playlist, except in a notification loop.
            _lastTransitionId = new AnimationBusiness().GetItems().FirstOrDefault(a => a.Type == "Transition" && a.AndroidFilePath == playlist.LastOrDefault())?.Id ?? _lastTransitionId;
            _videoPlayer.VideoSource = playlist;
        }

        /// <summary>
        /// The renderer loops the playlist; once its last clip ends the next one is chosen.
        /// </summary>
        private void OnClipFinished(object sender, EventArgs e)
        {
            _finishedClips++;
            if (_videoPlayer.VideoSource == null || _finishedClips < _videoPlayer.VideoSource.Count)
                return;

            Device.BeginInvokeOnMainThread(PlayNextAnimations);
        }

        /// <summary>
        /// Each playlist ends with a transition to the other pose, so the next one is of the other
        /// pose. A notification turns the mascot (transition of GetTransitionNotification) and
        /// loops its default clips until the notification is closed; then it turns back
        /// (GetEndTransitionNotification) and goes on.
        /// </summary>
        private void PlayNextAnimations()
        {
            if (!_isAnimationPlaying)
                return;

            try
            {
                ObservableCollection<string> playlist;
                string transition;
                switch (_playingAnimationType)
                {
                    case PlayingAnimationType.BeginNotification:
                        transition = _animationManagerService.GetTransitionNotification(_lastTransitionId, true);
                        playlist = _animationManagerService.GetRandomAnimationNamesOfOtherType();
                        playlist.RemoveAt(playlist.Count - 1);
                        if (!string.IsNullOrEmpty(transition))
                            playlist.Insert(0, transition);
                        _playingAnimationType = PlayingAnimationType.NotificationLoop;
                        break;
                    case PlayingAnimationType.NotificationLoop:
                        _finishedClips = 0;
                        return;
                    case PlayingAnimationType.EndNotification:
                        transition = _animationManagerService.GetEndTransitionNotification(_lastTransitionId);
                        playlist = _animationManagerService.GetRandomAnimationNames();
                        if (!string.IsNullOrEmpty(transition))
                            playlist.Insert(0, transition);
                        _playingAnimationType = PlayingAnimationType.Normal;
                        break;
                    default:
                        playlist = _animationManagerService.GetRandomAnimationNamesOfOtherType();
                        break;
                }

                Play(playlist);
            }
            catch (Exception e)
            {
                DependencyService.Get<ILogService>().WriteLog(e.ToString());
            }
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Shows the latest notification neither read nor ignored, unless its advice has an
        /// ignored notification.
        /// </summary>
        private void LoadNotification()
        {
            var notifications = _databaseManagerService.GetNotifications();
            var ignoredAdvices = notifications.Where(n => n.IsIgnored && n.IdAdvice != 0).Select(n => n.IdAdvice).ToList();
            _notification = notifications.Where(n => !n.IsRead && !n.IsIgnored && !ignoredAdvices.Contains(n.IdAdvice))
                                         .OrderByDescending(n => n.Timestamp)
                                         .FirstOrDefault();

            NotificationText = _notification?.Message ?? NoNotificationText;
            IsAdviceLinked = _notification != null && _notification.IdAdvice != 0;
            if (_notification != null && !IsNotificationVisible && _playingAnimationType == PlayingAnimationType.Normal)
                _playingAnimationType = PlayingAnimationType.BeginNotification;
            IsNotificationVisible = _notification != null;
        }

        private void CloseNotification(bool isIgnored)
        {
            if (_notification == null)
                return;

            if (isIgnored)
                _notification.IsIgnored = true;
            else
                _notification.IsRead = true;
            _databaseManagerService.UpdateNotification(_notification);

            if (_playingAnimationType == PlayingAnimationType.NotificationLoop)
                _playingAnimationType = PlayingAnimationType.EndNotification;
            else if (_playingAnimationType == PlayingAnimationType.BeginNotification)
                _playingAnimationType = PlayingAnimationType.Normal;
            IsNotificationVisible = false;
            LoadNotification();
        }

        private void DoOpenAdviceCommand(object param)
        {
            if (_notification == null || _notification.IdAdvice == 0)
                return;

            var adviceEntity = _databaseManagerService.GetAdviceById(_notification.IdAdvice);
            if (adviceEntity == null)
                return;

            GoToSpecificPage(new AdvicesPage(MapperSingleton.Instance.Map<AdviceEntity, Advice>(adviceEntity)));
        }

        #endregion
    }
}

/*
 * Shows a single advice in a popup. The constructor copies the thumbnail, title, description and
 * URL into bindable properties and flags video advices. OpenFileCommand either opens
 * VideoPlayerPage and closes the popup, or hands the URL to the device. CloseAdviceCommand only
 * closes the popup. Both commands remove the top page with PopPopupAsync from Rg.Plugins.Popup, so
 * this view model expects to be displayed as a popup.
 */
using Telnorex.Models;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Windows.Input;
using Telnorex.Commons;
using Telnorex.Views;
using Plugin.MediaManager;
using Xamarin.Forms;


namespace Telnorex.ViewModels
{
    public class PreviewAdviceViewModel : BaseViewModel
    {
        /// <summary>
        /// Kept so the commands can read the advice's Url directly rather than the bindable Video
        /// property.
        /// </summary>
        private readonly Advice _advice;
        private string _thumbnail;
        private string _title;
        private string _description;
        private string _video;
        private bool _isVideo ;
        private ICommand _openFileCommand;
        private ICommand _closeAdviceCommand;

        /// <summary>
        /// Constructor setting the given parameters
        /// </summary>
        /// <param name="advice"></param>
        public PreviewAdviceViewModel(INavigation navigation, Advice advice) : base(navigation)
        {
            // The advice must not be null, because the constructor reads its members straight
            // away.
            _advice = advice;
            this.Thumbnail = advice.ThumbnailUrl;
            this.Description = advice.Description;
            this.Title = advice.Title;
            this.Video = advice.Url;
            // The shared player loops, whatever the advice type: repeat is switched on if it is
            // off, so every preview finds it on.
            if (!CrossMediaManager.Current.MediaQueue.Repeat)
                CrossMediaManager.Current.PlaybackController.ToggleRepeat();

            // Si c'est une vidéo
            if (advice.Type == "video")
            {
                // The match is exact: any other Type, including another casing of "video", leaves
                // IsVideo false.
                IsVideo = true;
            }
        }

        #region ==================================================================================================== PROPERTIES

        public string Thumbnail
        {
            get => _thumbnail;
            set
            {
                _thumbnail = value;
                RaisePropertyChanged("Thumbnail");
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        public string Video
        {
            get => _video;
            set
            {
                _video = value;
                RaisePropertyChanged("Video");
            }
        }

        public bool IsVideo
        {
            get => _isVideo;
            set
            {
                _isVideo = value;
                RaisePropertyChanged("IsVideo");
            }
        }

        #endregion

        #region ==================================================================================================== COMMANDS

        public ICommand OpenFileCommand
        {
            get
            {
                // Created on first read and reused afterwards.
                _openFileCommand = _openFileCommand ?? new RelayCommand(DoOpenFileCommand);

                return _openFileCommand;
            }
        }
        private async void DoOpenFileCommand(object param)
        {
            if (IsVideo)
            {
                // The player page is requested first, then the popup is removed from the popup
                // stack.
                GoToSpecificPage(new VideoPlayerPage(_advice.Url));
                await Navigation.PopPopupAsync();
            }
            else if (!string.IsNullOrEmpty(_advice?.Url))
            {
                // Non-video advices with an empty or null Url do nothing. A malformed Url makes
                // the Uri constructor throw UriFormatException before the device is asked to open
                // it.
                Device.OpenUri(new Uri(_advice.Url));
            }
        }

        public ICommand CloseAdviceCommand
        {
            get
            {
                _closeAdviceCommand = _closeAdviceCommand ?? new RelayCommand(DoCloseAdvice);

                return _closeAdviceCommand;
            }
        }
        private async void DoCloseAdvice(object param)
        {
            // Removes only the topmost popup.
            await Navigation.PopPopupAsync();
        }

        #endregion

    }
}

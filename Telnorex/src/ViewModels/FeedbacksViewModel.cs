using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Telnorex.Commons;
using Telnorex.Models;
using Telnorex.Services;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    /// <summary>
    /// "Vos remarques": the remarks already sent, newest first, and the form that sends a new one.
    /// </summary>
    public class FeedbacksViewModel : BaseViewModel
    {
        private readonly WarningPopupManagement _warningPopup;
        private ObservableCollection<Feedback> _feedbacks;
        private string _message;
        private bool _isSendButtonEnabled;
        private ICommand _sendFeedbackCommand;

        public FeedbacksViewModel(INavigation navigation) : base(navigation)
        {
            _warningPopup = new WarningPopupManagement(navigation);
            Feedbacks = new ObservableCollection<Feedback>();
            IsSendButtonEnabled = true;
        }

        /// <summary>
        /// Reloads the remarks from the server each time the page appears.
        /// </summary>
        public async Task OnAppearing()
        {
            await GetSolsatraData();
        }

        private async Task GetSolsatraData()
        {
            var feedbackRootObject = await new SolsatraService().GetFeedbacks();
            // A failed request gives an empty root object, so the list is simply empty.
            var feedbacks = feedbackRootObject?.Feedbacks ?? Enumerable.Empty<Feedback>();
            Feedbacks = new ObservableCollection<Feedback>(feedbacks.OrderByDescending(f => f.Date));
        }

        public ICommand SendFeedbackCommand
        {
            get
            {
                _sendFeedbackCommand = _sendFeedbackCommand ?? new RelayCommand(DoSendFeedbackCommand);
                return _sendFeedbackCommand;
            }
        }

        /// <summary>
        /// Sends the typed remark. On success the field is emptied and the list reloaded; on
        /// failure the text stays so it can be sent again.
        /// </summary>
        private async void DoSendFeedbackCommand(object param)
        {
            if (string.IsNullOrWhiteSpace(Message))
            {
                await _warningPopup.Open("La remarque est requise.", true);
                return;
            }

            IsSendButtonEnabled = false;
            var isSent = await new SolsatraService().PostFeedbackAsync(new Feedback
            {
                Message = Message,
                Date = DateTime.Now
            });

            if (isSent)
            {
                Message = string.Empty;
                await GetSolsatraData();
            }
            else
            {
                await _warningPopup.Open("La remarque n'a pas pu être envoyée.", true);
            }
            IsSendButtonEnabled = true;
        }

        public ObservableCollection<Feedback> Feedbacks
        {
            get => _feedbacks;
            set
            {
                _feedbacks = value;
                RaisePropertyChanged(nameof(Feedbacks));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        public bool IsSendButtonEnabled
        {
            get => _isSendButtonEnabled;
            set
            {
                _isSendButtonEnabled = value;
                RaisePropertyChanged(nameof(IsSendButtonEnabled));
            }
        }
    }
}

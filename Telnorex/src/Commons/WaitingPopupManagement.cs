/*
 * Wraps one WaitingPopup together with the navigation used to show it. The constructor builds the
 * popup and sets its text; Open pushes it only when WaitingPopup.IsOpened is false, and Close
 * closes it only when IsOpened is true. Because IsOpened is checked on the type rather than on the
 * instance, any open waiting popup blocks Open.
 */
namespace Telnorex.Commons
{
    using System;
    using System.Threading.Tasks;
    using Telnorex.Views;
    using Rg.Plugins.Popup.Extensions;
    using Xamarin.Forms;

    public class WaitingPopupManagement
    {
        private WaitingPopup _waitingPopup;
        private INavigation _navigation;
        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                // Changing Message updates the popup's text at once, whether or not it is
                // currently shown.
                _message = value;
                _waitingPopup.DisplayPopup(value);
            }
        }

        public WaitingPopupManagement(INavigation navigation, string message)
        {
            _navigation = navigation;
            _waitingPopup = new WaitingPopup();
            Message = message;
            _waitingPopup.DisplayPopup(Message);
        }

        public void Close()
        {
            if (WaitingPopup.IsOpened)
            {
                _waitingPopup.Close(); 
            }
        }

        public async Task Open()
        {
            if (!WaitingPopup.IsOpened)
            {
                await _navigation.PushPopupAsync(_waitingPopup);
            }
        }

    }
}

/*
 * Wraps one WarningPopup and the navigation used to show it. Open sets the message and centering
 * and then pushes the popup, doing nothing when WarningPopup.IsOpened is true. Close closes it
 * only while it is open.
 */
namespace Telnorex.Commons
{
    using System.Threading.Tasks;
    using Telnorex.Views;
    using Rg.Plugins.Popup.Extensions;
    using Xamarin.Forms;

    class WarningPopupManagement
    {
        private WarningPopup _warningPopup;
        private INavigation _navigation;
        
        public WarningPopupManagement(INavigation navigation)
        {
            _navigation = navigation;
            _warningPopup = new WarningPopup();
        }

        public void Close()
        {
            if (WarningPopup.IsOpened)
            {
                _warningPopup.Close();
            }
        }

        public async Task Open(string message, bool isCentered)
        {
            if (!WarningPopup.IsOpened)
            {
                // The message is set before the push so it shows on first display; while a warning
                // is already open, a new message is dropped.
                _warningPopup.SetMessage(message, isCentered);
                await _navigation.PushPopupAsync(_warningPopup);
            }
        }



    }
}

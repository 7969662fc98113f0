namespace Telnorex.Commons
{
    using System.Threading.Tasks;
    using Telnorex.Views;
    using Rg.Plugins.Popup.Extensions;
    using Xamarin.Forms;

    /// <summary>
    /// Same pattern as WarningPopupManagement, around an InfoPopup whose text is given once to the
    /// constructor.
    /// </summary>
    public class InfoPopupManagement
    {
        private InfoPopup _infoPopup;
        private INavigation _navigation;

        public InfoPopupManagement(INavigation navigation, string message)
        {
            _navigation = navigation;
            _infoPopup = new InfoPopup();
            _infoPopup.SetText(message);
        }

        public async Task Open()
        {
            // Only one info popup is stacked at a time.
            if (!InfoPopup.IsOpened)
            {
                await _navigation.PushPopupAsync(_infoPopup);
            }
        }
    }
}

/*
 * Base view model that keeps the page's INavigation and a help-visibility flag, raising a property
 * change for the flag only when its value actually changes.
 */
using Telnorex.Commons;
using Telnorex.Services;
using Xamarin.Forms;

namespace Telnorex.ViewModels
{
    public class BaseViewModel : BaseRaiseEvent
    {
        public BaseViewModel(INavigation navigation)
        {
            Navigation = navigation;
        }
        private bool _isHelpVisible;
        public INavigation Navigation { get; set; }
        /// <summary>
        /// Reads the top of the main page's navigation stack and pushes the given page only when
        /// its type differs, so a page of the type already on top is not pushed again; with an
        /// empty stack nothing is pushed.
        /// </summary>
        public void GoToSpecificPage(Page page)
        {
            var nbNavigationStack = Application.Current.MainPage.Navigation.NavigationStack.Count;
            if (nbNavigationStack > 0)
            {
                var currentPage = Application.Current.MainPage.Navigation.NavigationStack[nbNavigationStack - 1];
                if (page.GetType() != currentPage.GetType())
                    this.Navigation.PushAsync(page);
            }
        }

        public bool IsHelpVisible
        {
            get => _isHelpVisible;
            set
            {
                if (value != _isHelpVisible)
                {
                    _isHelpVisible = value;
                    RaisePropertyChanged(nameof(IsHelpVisible));
                }
            }
        }
    }
}

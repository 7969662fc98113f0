// Stand-in for the SlideOverKit package, which no registry serves: a page that can show a slide-in menu over itself.
using Xamarin.Forms;

namespace SlideOverKit
{
    /// <summary>
    /// Side the menu comes in from.
    /// </summary>
    public enum MenuOrientation
    {
        LeftToRight
    }

    /// <summary>
    /// The menu a MenuContainerPage shows over its content.
    /// </summary>
    public class SlideMenuView : ContentView
    {
        public bool IsFullScreen { get; set; }

        public MenuOrientation MenuOrientations { get; set; }

        public Color BackgroundViewColor { get; set; }

        /// <summary>
        /// True while the menu is over its page.
        /// </summary>
        public bool IsShown { get; internal set; }
    }

    /// <summary>
    /// A page holding a slide menu; the menu is a child of the page, so it navigates through it.
    /// </summary>
    public class MenuContainerPage : ContentPage
    {
        private SlideMenuView _slideMenu;

        public SlideMenuView SlideMenu
        {
            get { return _slideMenu; }
            set
            {
                if (_slideMenu != null)
                    _slideMenu.Parent = null;
                _slideMenu = value;
                if (_slideMenu != null)
                    _slideMenu.Parent = this;
            }
        }

        public void ShowMenu()
        {
            if (_slideMenu != null)
                _slideMenu.IsShown = true;
        }

        public void HideMenu()
        {
            if (_slideMenu != null)
                _slideMenu.IsShown = false;
        }

        /// <summary>
        /// Leaving the page closes its menu.
        /// </summary>
        protected override void OnDisappearing()
        {
            HideMenu();
            base.OnDisappearing();
        }
    }
}

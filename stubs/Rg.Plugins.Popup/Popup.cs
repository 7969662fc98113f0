// Stand-in for the Rg.Plugins.Popup package, which no registry serves: a stack of popup pages shown over the current page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    /// <summary>
    /// The platform side of the popups: the activity hands the back key here first.
    /// </summary>
    public static class Popup
    {
        /// <summary>
        /// With a popup on screen, the back key is the top popup's: it closes unless its
        /// OnBackButtonPressed keeps it, and true is returned. With none, the usual back
        /// (<paramref name="backPressedHandler"/>) runs and false is returned.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
                PopupNavigation.Instance.PopAsync();
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown over the current page instead of replacing it.
    /// </summary>
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// False: the back key closes the popup, unless a popup page says otherwise.
        /// </summary>
        protected override bool OnBackButtonPressed() => false;
    }
}

namespace Rg.Plugins.Popup.Services
{
    /// <summary>
    /// The popups on screen, the top one last.
    /// </summary>
    public class PopupNavigation
    {
        private readonly object _lock = new object();
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_lock)
                {
                    return _stack.ToArray();
                }
            }
        }

        /// <summary>
        /// Puts the page on top, attached to the application, and makes it appear.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_lock)
            {
                _stack.Add(page);
            }
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Removes the top page and makes it disappear; nothing happens when no popup is shown.
        /// </summary>
        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (_lock)
            {
                if (_stack.Count == 0)
                    return Task.CompletedTask;
                page = _stack[_stack.Count - 1];
                _stack.RemoveAt(_stack.Count - 1);
            }
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// Popup calls on a page's navigation, all going to the one popup stack.
    /// </summary>
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}

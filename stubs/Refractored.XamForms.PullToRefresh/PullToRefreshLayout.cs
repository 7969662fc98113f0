// Stand-in for the Refractored.XamForms.PullToRefresh package, which no registry serves: a layout whose pull (IsRefreshing set to true) runs its refresh command.
using System.Windows.Input;
using Xamarin.Forms;

namespace Refractored.XamForms.PullToRefresh
{
    /// <summary>
    /// Wraps one content child. A pull sets IsRefreshing to true; when pulling is enabled this
    /// runs RefreshCommand. The command's own change of the bound value while it runs is not a pull.
    /// </summary>
    public class PullToRefreshLayout : ContentView
    {
        public static readonly BindableProperty IsPullToRefreshEnabledProperty =
            BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(PullToRefreshLayout), true);

        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(PullToRefreshLayout), false,
                BindingMode.TwoWay, propertyChanged: OnIsRefreshingChanged);

        public static readonly BindableProperty RefreshColorProperty =
            BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(PullToRefreshLayout), Color.Default);

        public static readonly BindableProperty RefreshCommandProperty =
            BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(PullToRefreshLayout));

        private bool _running;

        public bool IsPullToRefreshEnabled
        {
            get { return (bool)GetValue(IsPullToRefreshEnabledProperty); }
            set { SetValue(IsPullToRefreshEnabledProperty, value); }
        }

        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public Color RefreshColor
        {
            get { return (Color)GetValue(RefreshColorProperty); }
            set { SetValue(RefreshColorProperty, value); }
        }

        public ICommand RefreshCommand
        {
            get { return (ICommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }

        private static void OnIsRefreshingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = (PullToRefreshLayout)bindable;
            if (!(bool)newValue || !layout.IsPullToRefreshEnabled || layout._running)
                return;
            var command = layout.RefreshCommand;
            if (command == null || !command.CanExecute(null))
                return;
            layout._running = true;
            try
            {
                command.Execute(null);
            }
            finally
            {
                layout._running = false;
            }
        }
    }
}

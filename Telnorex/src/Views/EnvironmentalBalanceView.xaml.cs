using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Telnorex.ViewModels;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnvironmentalBalanceView : ContentView
    {
        public EnvironmentalBalanceView()
        {
            InitializeComponent();

            BindingContext = new EnvironmentalBalanceViewModel(Navigation);
            // Matches the state at position 0 before any swipe event fires.
            this.LeftArrowImage.IsVisible = false;
            this.RightArrowImage.IsVisible = true;
            // The arrows move to the previous and the next page.
            LeftArrowImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => CarouselView.Position = System.Math.Max(0, CarouselView.Position - 1)) });
            RightArrowImage.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => CarouselView.Position = System.Math.Min(CarouselView.ItemsSource.GetCount() - 1, CarouselView.Position + 1)) });

            CarouselView.PositionSelected += (sender, args) =>
            {
                // Both arrows show between the ends; each end then hides the arrow past it.
                this.LeftArrowImage.IsVisible = this.RightArrowImage.IsVisible = true;
                if (args.SelectedPosition == 0)
                {
                    this.LeftArrowImage.IsVisible = false;
                    this.RightArrowImage.IsVisible = true;
                }
                // With a single page, both checks match and this later one wins, so only the left
                // arrow shows.
                if (args.SelectedPosition == CarouselView.ItemsSource.GetCount() - 1)
                {
                    this.LeftArrowImage.IsVisible = true;
                    this.RightArrowImage.IsVisible = false;
                }
            };
        }
    }
}

/*
 * Tablet version of the consumption details page: it gives the shared base class its hybrid web
 * view and styles the kWh and euro buttons so that one looks selected and the other does not.
 * Which one is highlighted depends on BaseTabViewModel.IsGraphEuro when the page appears, and on
 * clicks afterwards.
 */
using Telnorex.CustomControls;
using Telnorex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumptionDetailsPageTablet : Shared.ConsumptionDetailsPageShared
    {
        public ConsumptionDetailsPageTablet()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gives the shared base class the web view declared in this page's XAML.
        /// </summary>
        public override MyHybridWebView GetCustomWebView()
        {
            return CustomWebView;
        }

        /// <summary>
        /// Reads the IsGraphEuro flag each time the page appears; the click handlers below only
        /// restyle the buttons and never write that flag.
        /// </summary>
        public override void OnAppearing()
        {
            if (BaseTabViewModel.IsGraphEuro)
            {
                PaintEurosClicked();
            }
            else
            {
                PaintKWHClicked();
            }
        }

        void ButtonKWHClicked(object sender, EventArgs e)
        {
            PaintKWHClicked();
        }

        private void PaintKWHClicked()
        {
            // Selected look is a blue fill with white text, and the other button gets a white fill
            // with blue text; the cast requires a "BlueColor" Color in the application resources.
            BtnKWH.BackgroundColor = (Color)Application.Current.Resources["BlueColor"];
            BtnKWH.BorderWidth = 1;
            BtnKWH.BorderColor = (Color)Application.Current.Resources["BlueColor"];
            BtnKWH.TextColor = Color.White;
            BtnEuros.BackgroundColor = Color.White;
            BtnEuros.BorderWidth = 1;
            BtnEuros.BorderColor = (Color)Application.Current.Resources["BlueColor"];
            BtnEuros.TextColor = (Color)Application.Current.Resources["BlueColor"];
        }

        void ButtonEurosClicked(object sender, EventArgs e)
        {
            PaintEurosClicked();
        }

        private void PaintEurosClicked()
        {
            // Mirror of PaintKWHClicked with the two buttons' roles swapped.
            BtnEuros.BackgroundColor = (Color)Application.Current.Resources["BlueColor"];
            BtnEuros.BorderWidth = 1;
            BtnEuros.BorderColor = (Color)Application.Current.Resources["BlueColor"];
            BtnEuros.TextColor = Color.White;
            BtnKWH.BackgroundColor = Color.White;
            BtnKWH.BorderWidth = 1;
            BtnKWH.BorderColor = (Color)Application.Current.Resources["BlueColor"];
            BtnKWH.TextColor = (Color)Application.Current.Resources["BlueColor"];
        }
    }
}

/*
 * Styles two toggle buttons on a consumption details page so that the selected unit, kWh or euros,
 * shows filled blue with white text and the other shows white with blue text. When the page
 * appears, BaseTabViewModel.IsGraphEuro picks which button is selected, and taps repaint the
 * buttons directly. GetCustomWebView gives the shared base page the web view defined in this
 * page's XAML.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Telnorex.Views.Shared;
using Telnorex.CustomControls;
using Telnorex.ViewModels;

namespace Telnorex.Views.Caldabex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumptionDetailsPageCaldabex : ConsumptionDetailsPageShared
    {
        public ConsumptionDetailsPageCaldabex()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the control named CustomWebView in the XAML so that shared base-page code can
        /// use it.
        /// </summary>
        public override MyHybridWebView GetCustomWebView()
        {
            return CustomWebView;
        }

        public override void OnAppearing()
        {
            // The selection is restored from IsGraphEuro each time the page appears, and the tap
            // handlers below only repaint without changing that flag.
            if (BaseTabViewModel.IsGraphEuro)
            {
                PaintEurosClicked();
            }
            else
            {
                PaintKWHClicked();
            }
        }

        private void ButtonKWHClicked(object sender, EventArgs e)
        {
            PaintKWHClicked();
        }

        private void PaintKWHClicked()
        {
            // Each paint method sets all properties of both buttons, so one call fully defines how
            // the pair looks, and "BlueColor" must exist in the application resources.
            BtnKWH.BackgroundColor = (Color)Application.Current.Resources["BlueColor"];
            BtnKWH.BorderWidth = 1;
            BtnKWH.BorderColor = (Color)Application.Current.Resources["BlueColor"];
            BtnKWH.TextColor = Color.White;

            BtnEuros.BackgroundColor = Color.White;
            BtnEuros.BorderWidth = 1;
            BtnEuros.BorderColor = (Color)Application.Current.Resources["BlueColor"];
            BtnEuros.TextColor = (Color)Application.Current.Resources["BlueColor"];
        }

        private void ButtonEurosClicked(object sender, EventArgs e)
        {
            PaintEurosClicked();
        }

        private void PaintEurosClicked()
        {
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

/*
 * Styles a pair of kWh/euro toggle buttons on the tablet consumption page. When the page appears,
 * BaseTabViewModel.IsGraphEuro decides which button is drawn as selected. The click handlers only
 * repaint the buttons and never change that flag. GetCustomWebView hands this page's web view to
 * the shared base page.
 */
using Telnorex.CustomControls;
using Telnorex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telnorex.Views.Shared;

namespace Telnorex.Views.Tablet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumptionPageTablet : ConsumptionPageShared
    {
        public ConsumptionPageTablet()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the page appears, so the highlighted button follows the shared
        /// IsGraphEuro flag rather than the last click.
        /// </summary>
        public override void OnAppearing()
        {
            if (BaseTabViewModel.IsGraphEuro)
                PaintEurosClicked();

            else
                PaintKWHClicked();
        }

        /// <summary>
        /// Overrides the shared page's hook so that the base type can reach this layout's
        /// CustomWebView.
        /// </summary>
        public override MyHybridWebView GetCustomWebView()
        {
            return CustomWebView;
        }

        private void ButtonKWHClicked(object sender, EventArgs e)
        {
            PaintKWHClicked();
        }

        /// <summary>
        /// Fills kWh blue with white text and leaves Euros white with a blue border and text;
        /// PaintEurosClicked does the mirror image.
        /// </summary>
        private void PaintKWHClicked()
        {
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

/*
 * Consumption page that shows two toggle buttons, kWh and euros, and styles whichever one is
 * selected. On appearing, the shared view-model flag IsGraphEuro decides which button is painted
 * as active. Each click handler only repaints the two buttons. GetCustomWebView passes the web
 * view declared in XAML up to the shared base page.
 */
using Telnorex.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Telnorex.CustomControls;

namespace Telnorex.Views.Caldabex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConsumptionPageCaldabex : Shared.ConsumptionPageShared
    {
        public ConsumptionPageCaldabex()
        {
            // Must run first so that BtnKWH, BtnEuros and CustomWebView exist before OnAppearing
            // paints them.
            InitializeComponent();
        }

        public override void OnAppearing()
        {
            if (BaseTabViewModel.IsGraphEuro)
                PaintEurosClicked();
            else
                PaintKWHClicked();
        }
        public override MyHybridWebView GetCustomWebView()
        {
            // Returns the web view declared in XAML to the shared base page.
            return CustomWebView;
        }

        void ButtonKWHClicked(object sender, EventArgs e)
        {
            PaintKWHClicked();
        }
        /// <summary>
        /// The active button gets a BlueColor fill with white text, and the other gets a white fill
        /// with BlueColor text; both keep a BlueColor border of width 1. The casts throw if the
        /// BlueColor resource is missing or is not a Color.
        /// </summary>
        void PaintKWHClicked()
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

        void ButtonEurosClicked(object sender, EventArgs e)
        {
            PaintEurosClicked();
        }
        /// <summary>
        /// Same styling as PaintKWHClicked, with the two buttons' roles swapped.
        /// </summary>
        void PaintEurosClicked()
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

/*
 * Builds a page of tappable advice tiles grouped by category, with layout sizes depending on
 * App.IsCaldabex. Initialize creates the view model, handing it BuildGridContent as a callback,
 * and either builds the tiles at once or shows a loading state until a "FinishLoading" message
 * arrives from sender "Advices". BuildGridContent asks the view model for the categories and adds,
 * for each one, an orange title label followed by a wrap layout of tiles. Each tile is a
 * single-cell grid whose tap runs SelectAdviceCommand with that tile's advice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telnorex.Commons;
using Telnorex.CustomControls;
using Telnorex.DataAccess.Interfaces;
using Telnorex.Models;
using Telnorex.Services;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using SlideOverKit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Telnorex.Views
{   
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvicesPage : MenuContainerPage
    {
        private Telnorex.ViewModels.AdvicesViewModel _advicesViewModel;

        public AdvicesPage()
        {
            Initialize();
        }

        /// <summary>
        /// Opens the page with an advice already chosen. Initialize must run first because it
        /// creates the view model whose command is used here, and the title bar then gets the back
        /// image.
        /// </summary>
        public AdvicesPage(Advice advice)
        {
            Initialize();
            // The advice is selected only when the command accepts it; otherwise the page just
            // shows the tiles.
            if (_advicesViewModel.SelectAdviceCommand.CanExecute(advice))
            {
                _advicesViewModel.SelectAdviceCommand.Execute(advice);
            }

            TitleBar.Image = Constants.ImageBackPath;
        }

        private void Initialize()
        {
            InitializeComponent();
            _advicesViewModel = new Telnorex.ViewModels.AdvicesViewModel(this.Navigation, BuildGridContent);
            BindingContext = _advicesViewModel;
            NavigationPage.SetHasNavigationBar(this, false);
            SlideMenu = new SlideMenuPage();
            TitleBar.TitlePage = Title;
            TitleBar.IsHelpVisible = false;

            // Tiles are built right away only when advices are refreshed and no advice service is
            // running; otherwise the page waits for the message below.
            if (SolsatraService.AreAdvicesNotRefreshed() || Constants.IsServiceAdvicesRunning)
            {
                _advicesViewModel.IsLoading = true;
                // Dropping any earlier handler for the "Advices" subscriber first means that
                // creating the page again does not leave several handlers that each rebuild the
                // tiles.
                MessagingCenter.Unsubscribe<string, bool>("Advices", "FinishLoading");
                MessagingCenter.Subscribe<string, bool>("Advices", "FinishLoading", (sender, args) =>
                {
                    // Messages from any other sender are ignored, so they neither clear the
                    // loading flag nor build tiles.
                    if (sender != "Advices")
                    {
                        return;
                    }

                    // A false argument leaves IsLoading set and builds nothing.
                    if (args)
                    {
                        _advicesViewModel.IsLoading = false;
                        // The rebuild is queued on the main thread, since the handler runs on
                        // whatever thread sent the message and the layout may only be changed on
                        // the UI thread.
                        Device.BeginInvokeOnMainThread(BuildGridContent);
                    }                    
                });
            }
            else
            {
                _advicesViewModel.IsLoading = false;
                BuildGridContent();
            }
        }

        private void BuildGridContent()
        {
            var result = _advicesViewModel.GetSolsatraData();
            // Produces one line per category, such as "Tips : 4" followed by a line break, which
            // is written through the platform log service.
            var log = string.Concat(result.Select(c => c.CategoryName + " : " + c.Advices.Count + "\r\n"));
            DependencyService.Get<ILogService>().WriteLog(log);

            // The stack is emptied first, so a rebuild after a refresh replaces the tiles instead
            // of adding another title and tile row per category.
            AdviceStack.Children.Clear();
            foreach (var category in result)
            {                
                AdviceStack.Children.Add(BuildTitle(category.CategoryName));
                AdviceStack.Children.Add(BuildWrapLayout(category.Advices));
            }
        }

        private Label BuildTitle(string title)
        {
            return new Label
            {
                FontSize = App.IsCaldabex ? Device.GetNamedSize(NamedSize.Medium, typeof(Label)) : Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(0, 10, 0, 0),
                TextColor = (Color)Application.Current.Resources["OrangeColor"],
                Text = title,
                HorizontalTextAlignment = TextAlignment.Start
            };
        }

        private WrapLayout BuildWrapLayout(IList<Advice> advices)
        {
            // Tiles run horizontally and wrap onto new rows, 20 units apart.
            var wrapLayout = new WrapLayout
            {
                Orientation = StackOrientation.Horizontal,               
                Spacing = 20
            };

            foreach (var advice in advices)
            {
                wrapLayout.Children.Add(BuildGrid(advice));
            }

            return wrapLayout;
        }

        private Grid BuildGrid(Advice advice)
        {
            // The tile is about 16:9 in both sizes: 200x110 on Caldabex, 250x141 otherwise.
            var grid = new Grid {
                HeightRequest = App.IsCaldabex ? 110 : 141,
                WidthRequest = App.IsCaldabex ? 200 : 250,
                BackgroundColor = Color.White,
            };

            grid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = _advicesViewModel.SelectAdviceCommand,
                CommandParameter = advice
            });

            // In a single-cell grid later children are drawn on top, so the half-transparent
            // filter darkens the thumbnail and the white title stays readable above both.
            grid.Children.Add(BuildThumbnail(advice.ThumbnailUrl));
            grid.Children.Add(BuildFilter(advice));
            grid.Children.Add(BuildAdviceTitle(advice.Title));

            return grid;
        }

        private Image BuildThumbnail(string imageUrl)
        {
            // Fill stretches the image to the tile's full size, ignoring its own aspect ratio.
            return new Image { Source = imageUrl, Aspect = Aspect.Fill };
        }

        private Label BuildAdviceTitle(string adviceTitle)
        {
            return new Label
            {
                FontSize = App.IsCaldabex ? Device.GetNamedSize(NamedSize.Small, typeof(Label)) : Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = adviceTitle
            };
        }

        private BoxView BuildFilter(Advice advice)
        {
            // A black box at 0.5 opacity covers the whole cell as a dimming layer.
            return new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.5
            };
        }
    }
}

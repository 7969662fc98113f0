/*
 * Checks the "Mon bâtiment" tabs and carousel, the About link, the settings tabs, the profile's
 * tariff, switch and child counter, and notification management. Most tests build view models
 * directly and read their views, the stored settings and the database. G2Host.Start runs before
 * each test, and Dispose resets App.IsCaldabex, which two theories set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telnorex.Commons;
using Telnorex.DataAccess.Databases;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Services;
using Telnorex.ViewModels;
using Telnorex.Views;
using Telnorex.Views.Caldabex;
using Telnorex.Views.Tablet;
using Xamarin.Forms;
using Xunit;

namespace Telnorex.Tests
{
    /// <summary>
    /// "Mon bâtiment" and the settings (profile, notification management), through their view
    /// models and views.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so G2Host.Start runs before each one.
        /// </summary>
        public SettingsTests()
        {
            G2Host.Start();
        }

        public void Dispose()
        {
            // Tests set this process-wide flag; clearing it keeps later tests on the default
            // layout.
            App.IsCaldabex = false;
        }

        [Fact]
        public void BuildingTabsAndTheCarouselArrows()
        {
            var db = new DatabaseManagerService();
            // Both tables are emptied first, so each carousel page is built from exactly the one
            // row added below.
            db.DeleteBuildingInstants();
            db.DeleteCarbonFootprintInstants();
            db.AddBuildingInstant(new BuildingInstantaneousEntity { SensorId = "building_meter", Room = "Séjour", Value = "3.5", Unit = "kWh", Date = DateTime.Now });
            db.AddCarbonFootprintInstant(new CarbonFootprintInstantaneousEntity { SensorId = "carbon_footprint_meter", Room = "Séjour", Value = "0.2", Unit = "kg", Date = DateTime.Now });
            var vm = new BuildingViewModel(null, null);
            // A new BuildingViewModel opens on its explanation view.
            Assert.IsType<ExplanationView>(vm.View);

            // The argument "1" is a tab index given as a string: it opens Tabs[1] and closes
            // Tabs[0].
            vm.OnSelectedItemCommand.Execute("1");

            Assert.True(vm.Tabs[1].IsOpenned);
            Assert.False(vm.Tabs[0].IsOpenned);
            var balance = Assert.IsType<EnvironmentalBalanceView>(vm.View);
            var pages = ((EnvironmentalBalanceViewModel)balance.BindingContext).CarouselContents;
            Assert.Equal(new[] { "Consommation du bâtiment", "Empreinte carbone du bâtiment" }, pages.Select(p => p.Title));
            // The first page's HTML embeds each room with its value, here the single "Séjour" row
            // at 3.5.
            Assert.Contains("[\"Séjour\", 3.5]", pages[0].HtmlContent);
            Assert.Contains("var unite = \"kg\";", pages[1].HtmlContent);

            var carousel = balance.FindByName<CarouselView.FormsPlugin.Abstractions.CarouselViewControl>("CarouselView");
            var left = balance.FindByName<Image>("LeftArrowImage");
            var right = balance.FindByName<Image>("RightArrowImage");
            ((TapGestureRecognizer)right.GestureRecognizers[0]).Command.Execute(null);
            // Tapping the right arrow moves to the last of the two pages, so the left arrow shows
            // and the right one hides.
            Assert.Equal(1, carousel.Position);
            Assert.True(left.IsVisible);
            Assert.False(right.IsVisible);
            ((TapGestureRecognizer)left.GestureRecognizers[0]).Command.Execute(null);
            // The left arrow goes back to page 0, where the left arrow hides again.
            Assert.Equal(0, carousel.Position);
            Assert.False(left.IsVisible);
        }

        [Fact]
        public void AboutInfoclimatLinkOpensTheSite()
        {
            // Console output is captured because the link tap is checked through the
            // "[navigateur]" line written there; the finally block restores the real writer even
            // if the test fails.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                using (var host = new TestHost().Launch())
                {
                    host.Run(() => Application.Current.MainPage = new NavigationPage(new AboutPage()));
                    host.Execute("tap www.infoclimat.fr");
                }
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("[navigateur] http://www.infoclimat.fr/", output.ToString());
        }

        [Theory]
        [InlineData(false, typeof(ProfilViewTablet))]
        [InlineData(true, typeof(ProfilViewCaldabex))]
        public void SettingsTabsShowTheProfileAndTheNotificationManagement(bool isCaldabex, Type profile)
        {
            // Tabs[1], the profile, is open from the start, and its view type depends on
            // App.IsCaldabex.
            App.IsCaldabex = isCaldabex;
            var vm = new SettingsMainViewModel(null);
            Assert.True(vm.Tabs[1].IsOpenned);
            Assert.IsType(profile, vm.View);

            // "2" selects the notification management tab and closes the profile.
            vm.OnSelectedItemCommand.Execute("2");

            Assert.True(vm.Tabs[2].IsOpenned);
            Assert.False(vm.Tabs[1].IsOpenned);
            Assert.IsType<ManageView>(vm.View);
        }

        /// <summary>
        /// A comma decimal mark is read and the value is stored divided by 100: "18,5" becomes
        /// 0.185 €/kWh and is shown back as 18.5. "abc" keeps 0.1466, shown as 14.66.
        /// </summary>
        [Theory]
        [InlineData("18,5", 0.185, 18.5)]
        [InlineData("20", 0.2, 20)]
        [InlineData("abc", 0.1466, 14.66)] // unreadable: nothing changes
        public void TariffTypedAndValidatedIsStoredInEurosPerKwh(string typed, double stored, double shown)
        {
            Settings.AccountEnergySettings = 0.1466;
            var vm = new ProfilViewModel(null) { EnergyValue = typed };

            vm.ValidEnergyCommand.Execute(null);

            // Compared to six decimal places.
            Assert.Equal(stored, Settings.AccountEnergySettings, 6);
            Assert.Equal(shown, vm.Energy, 6);
        }

        [Fact]
        public void ProfileSwitchAndSteppersWriteTheirSettings()
        {
            // The count starts at zero; two increases and one decrease give 1, and two more
            // decreases stop at 0 rather than going negative, as a new view model reads back.
            Settings.AccountNbChildSettings = 0;
            var vm = new ProfilViewModel(null);

            // The switch writes straight to Settings.AccountAnimationSettings in both directions.
            vm.AnimationState = false;
            Assert.False(Settings.AccountAnimationSettings);
            vm.AnimationState = true;
            Assert.True(Settings.AccountAnimationSettings);

            vm.IncreaseNbChildCommand.Execute(null);
            vm.IncreaseNbChildCommand.Execute(null);
            vm.DecreaseNbChildCommand.Execute(null);
            Assert.Equal(1, Settings.AccountNbChildSettings);
            vm.DecreaseNbChildCommand.Execute(null);
            vm.DecreaseNbChildCommand.Execute(null);
            Assert.Equal(0, new ProfilViewModel(null).NbChild);
        }

        [Fact]
        public void IntrusionLevelIsKeptAndIgnoredNotificationsCanBeReenabled()
        {
            var db = new DatabaseManagerService();
            // Notifications and advices are cleared, so the only ignored notification is the one
            // linked to advice 7 below.
            new DatabaseAccess<NotificationEntity>().DeleteAllItems();
            db.DeleteAdvices();
            db.DeleteAdvicesCategory();
            db.AddAdvices(new List<AdviceCategoryEntity>
            {
                new AdviceCategoryEntity { CategoryName = "1 Chauffage", Advices = new List<AdviceEntity> { new AdviceEntity { Id = 7, Title = "Baissez d'un degré" } } }
            });
            db.AddNotification(new NotificationEntity { Message = "Baissez d'un degré", IdAdvice = 7, IsIgnored = true });

            var vm = new ManageViewModel(null);
            // Choosing the second level stores it, so a new view model opens with level Id 1.
            vm.SelectedIntrusionLevel = vm.IntrusionLevels[1];
            // Ignored notifications are grouped under their advice's category, here "1 Chauffage",
            // with the "Réactiver" header.
            var group = Assert.Single(vm.DisabledNotificationGroups);
            Assert.Equal("Réactiver", group.Header);
            Assert.Equal("1 Chauffage", group.Title);
            Assert.Equal("Baissez d'un degré", Assert.Single(group).Text);

            // Re-enabling saves the notification as not ignored, so the reopened list is empty.
            group[0].IsDisabled = false;

            var reopened = new ManageViewModel(null);
            Assert.Equal(1, reopened.SelectedIntrusionLevel.Id);
            Assert.True(reopened.IsListEmpty);
            Assert.False(db.GetNotifications().Single().IsIgnored);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Telnorex.Commons;
using Telnorex.Commons.Helpers;
using Telnorex.DataAccess.Databases;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.Models;
using Telnorex.Services;
using Telnorex.ViewModels.EntitiesVMWrappers;
using Xunit;

namespace Telnorex.Tests
{
    /// <summary>
    /// The service layer the jobs rest on: DatabaseManagerService over the business classes, the
    /// mapper and the date helper, in the app started on the device.
    /// </summary>
    public class ServiceLayerTests : IClassFixture<ServiceLayerTests.LaunchedApp>
    {
        /// <summary>
        /// Started once for the class: the start registers the SQLite connection and the log.
        /// </summary>
        public sealed class LaunchedApp : IDisposable
        {
            private readonly TestHost _host = new TestHost().Launch();

            public void Dispose() => _host.Dispose();
        }

        [Fact]
        public void IntervalsAreReadBackBySource()
        {
            var service = new DatabaseManagerService();
            new DatabaseAccess<IntervalEntity>().DeleteAllItems();
            service.AddInterval(new IntervalEntity { Name = "jour", Hours = -24, SourceName = "power_lighting" });
            service.AddInterval(new IntervalEntity { Name = "semaine", Hours = -168, SourceName = "power_lighting" });
            service.AddInterval(new IntervalEntity { Name = "jour", Hours = -24, SourceName = "power_heating" });

            var intervals = service.GetIntervalBySource("power_lighting");

            Assert.Equal(new[] { "jour", "semaine" }, intervals.Select(i => i.Name).OrderBy(n => n));
            Assert.All(intervals, i => Assert.Equal("power_lighting", i.SourceName));
            Assert.Empty(service.GetIntervalBySource("power_common"));
        }

        [Fact]
        public void MutedNotificationMapsToWrapperAndUnmutingSavesItBack()
        {
            var service = new DatabaseManagerService();
            new DatabaseAccess<NotificationEntity>().DeleteAllItems();
            service.AddNotification(new NotificationEntity { Message = "Fermez les volets", IsIgnored = true, IsRead = true, IdAdvice = 5 });
            var stored = service.GetNotifications().Single();

            var wrapper = MapperSingleton.Instance.Map<NotificationEntity, DisabledNotificationVMWrapper>(stored);
            Assert.Equal("Fermez les volets", wrapper.Text);
            Assert.True(wrapper.IsDisabled);
            Assert.Equal(stored.Id, wrapper.Id);
            // Filling the wrapper already saves it: the row must keep its link to the advice.
            Assert.Equal(5, service.GetNotifications().Single().IdAdvice);

            // The setter maps the wrapper back and saves it over the same row.
            wrapper.IsDisabled = false;

            var saved = service.GetNotifications().Single();
            Assert.False(saved.IsIgnored);
            Assert.Equal("Fermez les volets", saved.Message);
            Assert.Equal(5, saved.IdAdvice);
            Assert.True(saved.IsRead);
        }

        [Fact]
        public void StoredAdviceCategoriesMapToModels()
        {
            var entities = new List<AdviceCategoryEntity>
            {
                new AdviceCategoryEntity
                {
                    Id = 1, CategoryName = "1 Chauffage",
                    Advices = new List<AdviceEntity> { new AdviceEntity { Id = 11, Title = "Baisser d'un degré", Type = "video", Url = "media/chauffage.mp4" } }
                }
            };

            var categories = MapperSingleton.Instance.Map<List<AdviceCategoryEntity>, List<AdviceCategory>>(entities);

            var advice = Assert.Single(Assert.Single(categories).Advices);
            Assert.Equal("1 Chauffage", categories[0].CategoryName);
            Assert.Equal((11, "Baisser d'un degré", "video", "media/chauffage.mp4"), (advice.Id, advice.Title, advice.Type, advice.Url));
        }

        [Theory]
        [InlineData("2024-05-13 14:30", "2024-05-13")] // a Monday stays on its own day, at midnight
        [InlineData("2024-05-19 08:00", "2024-05-13")] // a Sunday goes back to the Monday before
        public void StartOfWeekIsTheMondayBeforeAtMidnight(string date, string monday)
        {
            Assert.Equal(DateTime.Parse(monday), DateTime.Parse(date).StartOfWeek(DayOfWeek.Monday));
        }
    }
}

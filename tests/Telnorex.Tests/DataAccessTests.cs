/*
 * Tests DatabaseAccess against the SQLite database of the launched app. The class fixture launches
 * the app once for all the tests and disposes it after the last one. Advice tests clear both
 * advice tables first, and then check child rows, their foreign key and insert-or-replace. The
 * failure test swaps the ISqLite registration for one that throws, captures standard error, and
 * restores both in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite.Net;
using Telnorex.DataAccess.Databases;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Xamarin.Forms;
using Xunit;

namespace Telnorex.Tests
{
    /// <summary>
    /// DatabaseAccess on a real SQLite file, reached through the ISqLite and ILogService that
    /// DependencyService hands out once the app has started (003's SqLiteConn and LogService).
    /// </summary>
    public class DataAccessTests : IClassFixture<DataAccessTests.LaunchedApp>
    {
        /// <summary>
        /// Started once for the class: the start registers the SQLite connection and the log.
        /// </summary>
        public sealed class LaunchedApp : IDisposable
        {
            /// <summary>
            /// Launched in the fixture's constructor, before the first test of the class.
            /// </summary>
            private readonly TestHost _host = new TestHost().Launch();

            public void Dispose() => _host.Dispose();
        }

        /// <summary>
        /// Always category Id 2 with advices 21 and 22, so repeated inserts hit the same keys.
        /// </summary>
        private static AdviceCategoryEntity Category(string name) => new AdviceCategoryEntity
        {
            Id = 2,
            CategoryName = name,
            Advices = new List<AdviceEntity>
            {
                new AdviceEntity { Id = 21, Title = "Éteindre la lumière", Type = "video" },
                new AdviceEntity { Id = 22, Title = "Baisser le chauffage", Type = "image" }
            }
        };

        private static void ClearAdvices()
        {
            // Children go before their category.
            new DatabaseAccess<AdviceEntity>().DeleteAllItems();
            new DatabaseAccess<AdviceCategoryEntity>().DeleteAllItems();
        }

        [Fact]
        public void CategoryInsertedWithItsAdvicesReadsBackWithThem()
        {
            ClearAdvices();
            // As on a fresh install, the advices' table is not there yet.
            using (var connection = DependencyService.Get<ISqLite>().GetConnection())
            {
                // The connection is only needed for the drop, and the using block closes it.
                connection.DropTable<AdviceEntity>();
            }
            // Inserting with children true must create the missing advices table and store both
            // advices.
            new DatabaseAccess<AdviceCategoryEntity>().InsertItems(new[] { Category("2 Lumière") }, true);

            var category = Assert.Single(new DatabaseAccess<AdviceCategoryEntity>().GetItems());
            Assert.Equal("2 Lumière", category.CategoryName);
            // Sorted, because the order the children are read back in is not asserted.
            Assert.Equal(new[] { "Baisser le chauffage", "Éteindre la lumière" }, category.Advices.Select(a => a.Title).OrderBy(t => t));
            // The child's category key is filled in from its parent's Id, 2.
            Assert.Equal(2, new DatabaseAccess<AdviceEntity>().GetItem(22).IdCategory);
        }

        [Theory]
        [InlineData(false, 0)]
        [InlineData(true, 2)]
        public void InsertOrReplaceKeepsOneRowPerKey(bool withChildren, int advices)
        {
            ClearAdvices();
            var access = new DatabaseAccess<AdviceCategoryEntity>();
            access.InsertOrReplaceItem(Category("2 Lumière"), withChildren);
            access.InsertOrReplaceItem(Category("2 Éclairage"), withChildren);

            var category = Assert.Single(access.GetItems());
            Assert.Equal("2 Éclairage", category.CategoryName);
            Assert.Equal(advices, category.Advices.Count);
        }

        [Fact]
        public void DeleteRemovesOneRowAndDeleteAllEmptiesTheTable()
        {
            var access = new DatabaseAccess<AnimationEntity>();
            access.DeleteAllItems();
            access.InsertItems(new[] { new AnimationEntity { Name = "a" }, new AnimationEntity { Name = "b" } });

            // The Id is read back after insert, since the entities were inserted without one.
            access.DeleteItem(access.GetItems().Single(a => a.Name == "a").Id);
            Assert.Equal("b", Assert.Single(access.GetItems()).Name);

            access.DeleteAllItems();
            Assert.Empty(access.GetItems());
        }

        [Fact]
        public void FailingConnectionIsLoggedAndGivesEmptyListOrNull()
        {
            var sqlite = DependencyService.Get<ISqLite>();
            var error = Console.Error;
            var log = new StringWriter();
            // Every later DatabaseAccess gets a connection that throws.
            DependencyService.RegisterSingleton<ISqLite>(new FailingSqLite());
            // Captures the log lines, which go to standard error.
            Console.SetError(log);
            try
            {
                // A failed read gives an empty list or null instead of throwing.
                Assert.Empty(new DatabaseAccess<AnimationEntity>().GetItems());
                Assert.Null(new DatabaseAccess<AnimationEntity>().GetItem(1));
            }
            finally
            {
                Console.SetError(error);
                // Restored even if an assertion fails, so the other tests keep the working
                // database.
                DependencyService.RegisterSingleton(sqlite);
            }
            // Splitting on the message gives one more piece than there are occurrences: one logged
            // line per failed call, so two.
            Assert.Equal(2, log.ToString().Split("E/Telnorex: System.IO.IOException: base inaccessible").Length - 1);
        }

        private class FailingSqLite : ISqLite
        {
            public SQLiteConnection GetConnection() => throw new IOException("base inaccessible");
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SQLite.Net;
using SQLite.Net.Platform.XamarinAndroid;
using Telnorex.DataAccess.Databases;
using Telnorex.DataAccess.Databases.Entities;
using Telnorex.DataAccess.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Telnorex.Tests
{
    /// <summary>
    /// DatabaseAccess on a real SQLite file, reached through the ISqLite and ILogService that
    /// DependencyService hands out, as in the app.
    /// TODO: go through 003's SqLiteConn and Forms.Init once they compile.
    /// </summary>
    public class DataAccessTests
    {
        private static readonly TestSqLite Sqlite = new TestSqLite();
        private static readonly TestLog Log = new TestLog();

        static DataAccessTests()
        {
            try
            {
                _ = Device.PlatformServices;
            }
            catch (InvalidOperationException)
            {
                Device.PlatformServices = DispatchProxy.Create<IPlatformServices, AssembliesOnly>();
            }
            DependencyService.RegisterSingleton<ISqLite>(Sqlite);
            DependencyService.RegisterSingleton<ILogService>(Log);
        }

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
            new DatabaseAccess<AdviceEntity>().DeleteAllItems();
            new DatabaseAccess<AdviceCategoryEntity>().DeleteAllItems();
        }

        [Fact]
        public void CategoryInsertedWithItsAdvicesReadsBackWithThem()
        {
            ClearAdvices();
            new DatabaseAccess<AdviceCategoryEntity>().InsertItems(new[] { Category("2 Lumière") }, true);

            var category = Assert.Single(new DatabaseAccess<AdviceCategoryEntity>().GetItems());
            Assert.Equal("2 Lumière", category.CategoryName);
            Assert.Equal(new[] { "Baisser le chauffage", "Éteindre la lumière" }, category.Advices.Select(a => a.Title).OrderBy(t => t));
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

            access.DeleteItem(access.GetItems().Single(a => a.Name == "a").Id);
            Assert.Equal("b", Assert.Single(access.GetItems()).Name);

            access.DeleteAllItems();
            Assert.Empty(access.GetItems());
        }

        [Fact]
        public void FailingConnectionIsLoggedAndGivesEmptyListOrNull()
        {
            var logged = Log.Lines.Count;
            Sqlite.Fail = true;
            try
            {
                Assert.Empty(new DatabaseAccess<AnimationEntity>().GetItems());
                Assert.Null(new DatabaseAccess<AnimationEntity>().GetItem(1));
            }
            finally
            {
                Sqlite.Fail = false;
            }
            Assert.True(Log.Lines.Count >= logged + 2);
        }

        private class TestSqLite : ISqLite
        {
            private readonly string _path = Path.Combine(Path.GetTempPath(), "telnorex-tests-" + Guid.NewGuid().ToString("N") + ".db3");

            public bool Fail { get; set; }

            public SQLiteConnection GetConnection()
            {
                if (Fail)
                {
                    throw new IOException("base inaccessible");
                }
                return new SQLiteConnection(new SQLitePlatformAndroid(), _path);
            }
        }

        private class TestLog : ILogService
        {
            public List<string> Lines { get; } = new List<string>();

            public void WriteLog(string log) => Lines.Add(log);
        }

        /// <summary>
        /// Headless platform services for DependencyService: it only needs the assemblies.
        /// </summary>
        public class AssembliesOnly : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                if (targetMethod.Name == nameof(IPlatformServices.GetAssemblies))
                {
                    return AppDomain.CurrentDomain.GetAssemblies();
                }
                throw new NotSupportedException(targetMethod.Name);
            }
        }
    }
}

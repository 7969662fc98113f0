// Stand-in for SQLite.Net-PCL's SQLiteConnection: the work is done by sqlite-net-pcl (namespace SQLite).
using System;
using System.Linq;
using SQLite.Net.Interop;
using CreateFlags = global::SQLite.CreateFlags;
using TableMapping = global::SQLite.TableMapping;

namespace SQLite.Net
{
    /// <summary>
    /// Connection to one database file, opened read-write and created when missing. Get, Insert,
    /// InsertOrReplace, Delete, DeleteAll and Dispose come from sqlite-net's connection, which loads
    /// the native library of the machine, so the platform needs nothing more.
    /// </summary>
    public class SQLiteConnection : global::SQLite.SQLiteConnection
    {
        public SQLiteConnection(ISQLitePlatform platform, string databasePath)
            : base(databasePath)
        {
        }

        /// <summary>
        /// Creates the table of T when missing, keyed as its [PrimaryKey] and [AutoIncrement] say.
        /// </summary>
        public void CreateTable<T>()
        {
            base.CreateTable<T>(KeyFlags(typeof(T)));
        }

        /// <summary>
        /// The mapping of a type, keyed as its attributes say. sqlite-net keeps one mapping per type
        /// for every connection, and reads only its own key attributes: the entities' key is their
        /// Id, so it is given to sqlite-net as its implicit primary key.
        /// </summary>
        public new TableMapping GetMapping(Type type, CreateFlags createFlags = CreateFlags.None)
        {
            return base.GetMapping(type, createFlags | KeyFlags(type));
        }

        private static CreateFlags KeyFlags(Type type)
        {
            var key = type.GetProperties().FirstOrDefault(p => Attribute.IsDefined(p, typeof(global::SQLite.Net.Attributes.PrimaryKeyAttribute)));
            if (key == null || key.Name != "Id")
            {
                return CreateFlags.None;
            }
            return Attribute.IsDefined(key, typeof(global::SQLite.Net.Attributes.AutoIncrementAttribute))
                ? CreateFlags.ImplicitPK | CreateFlags.AutoIncPK
                : CreateFlags.ImplicitPK;
        }
    }
}

// Stand-in for SQLite.Net-PCL's SQLiteConnection: the work is done by sqlite-net-pcl (namespace SQLite).
using SQLite.Net.Interop;

namespace SQLite.Net
{
    /// <summary>
    /// Connection to one database file, opened read-write and created when missing. CreateTable,
    /// Get, Insert, InsertOrReplace, Delete, DeleteAll and Dispose come from sqlite-net's connection.
    /// </summary>
    public class SQLiteConnection : global::SQLite.SQLiteConnection
    {
        public SQLiteConnection(ISQLitePlatform platform, string databasePath)
            : base(databasePath)
        {
            this.Platform = platform;
        }

        public ISQLitePlatform Platform { get; }
    }
}

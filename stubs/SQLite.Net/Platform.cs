// Stand-in for SQLite.Net-PCL's platform types: the native SQLite comes with sqlite-net-pcl.
namespace SQLite.Net.Interop
{
    /// <summary>
    /// The platform a connection runs on.
    /// </summary>
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
    /// <summary>
    /// The Android platform. sqlite-net-pcl loads the native e_sqlite3 of the machine it runs on.
    /// </summary>
    public class SQLitePlatformAndroid : SQLite.Net.Interop.ISQLitePlatform
    {
    }
}

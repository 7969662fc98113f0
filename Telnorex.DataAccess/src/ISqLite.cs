/*
 * Platform hook that supplies the SQLite connection DatabaseAccess opens for each operation.
 */
using SQLite.Net;

namespace Telnorex.DataAccess.Databases
{
    public interface ISqLite
    {
        SQLiteConnection GetConnection();
    }
}

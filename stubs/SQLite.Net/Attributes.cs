// Stand-in for SQLite.Net-PCL's mapping attributes: sqlite-net-pcl reads them through their base types.
namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Marks the primary key column.
    /// </summary>
    public class PrimaryKeyAttribute : global::SQLite.PrimaryKeyAttribute
    {
    }

    /// <summary>
    /// Lets the database generate the integer primary key on insert.
    /// </summary>
    public class AutoIncrementAttribute : global::SQLite.AutoIncrementAttribute
    {
    }

    /// <summary>
    /// Keeps a property out of the table.
    /// </summary>
    public class IgnoreAttribute : global::SQLite.IgnoreAttribute
    {
    }
}

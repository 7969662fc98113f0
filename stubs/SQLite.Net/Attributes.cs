// Stand-in for SQLite.Net-PCL's mapping attributes, read by this assembly's SQLiteConnection and by sqlite-net-pcl.
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Marks the primary key column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// Lets the database generate the integer primary key on insert.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AutoIncrementAttribute : Attribute
    {
    }

    /// <summary>
    /// Keeps a property out of the table (sqlite-net honours its own attribute and those derived from it).
    /// </summary>
    public class IgnoreAttribute : global::SQLite.IgnoreAttribute
    {
    }
}

// Stand-in for SQLiteNetExtensions' relationship attributes, read by the extension methods of this assembly.
using System;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Which operations a relationship passes on to the related rows.
    /// </summary>
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    /// <summary>
    /// A list of children whose InverseForeignKey property holds the parent's primary key. The
    /// list itself is not a column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : SQLite.IgnoreAttribute
    {
        public OneToManyAttribute(string inverseForeignKey = null, string inverseProperty = null)
        {
            this.InverseForeignKey = inverseForeignKey;
            this.InverseProperty = inverseProperty;
        }

        public string InverseForeignKey { get; }

        public string InverseProperty { get; }

        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>
    /// Marks a column that holds the primary key of a row of ForeignType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            this.ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }
}

// Stands in for SQLiteNetExtensions' relationship attributes. Core.Helpers' MessageRowDb marks its
// List<AttachmentRowDb> and List<CardActionRowDb> with [OneToMany(CascadeOperations =
// CascadeOperation.All)] and creates all three tables with sqlite-net's CreateTables, so OneToMany is
// an IgnoreAttribute (sqlite-net must not map the lists as columns). A child row names its parent
// type with [ForeignKey(typeof(Parent))] on an ordinary column, indexed for the child look-ups.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        /// <summary>GetAllWithChildren(recursive: true) also reads the children's own children.</summary>
        CascadeRead = 1,
        /// <summary>InsertWithChildren(recursive: true) also inserts the children's own children.</summary>
        CascadeInsert = 2,
        All = CascadeRead | CascadeInsert,
    }

    /// <summary>A list of child rows whose [ForeignKey] points at this row's primary key.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    /// <summary>The column holding the primary key of a row of <see cref="ForeignType"/>.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }
}

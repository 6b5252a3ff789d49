// Stand-in for SQLiteNetExtensions (relationship attributes only). Like the real ones they derive from
// SQLite.IgnoreAttribute, so sqlite-net never maps the related properties as columns.
using System;

namespace SQLiteNetExtensions.Attributes
{
    [Flags]
    public enum CascadeOperation
    {
        None = 0,
        CascadeRead = 1,
        CascadeInsert = 2,
        CascadeDelete = 4,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : SQLite.IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OneToOneAttribute : SQLite.IgnoreAttribute
    {
        public CascadeOperation CascadeOperations { get; set; }
    }
}

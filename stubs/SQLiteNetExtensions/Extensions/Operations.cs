// Stands in for SQLiteNetExtensions' read and write extensions on sqlite-net's SQLiteConnection, as
// Core.Helpers' MessagesDb calls them: GetAllWithChildren<MessageRowDb>() to read every message with
// its attachment and action rows, and InsertWithChildren(message) to store a new message with them.
// The children of a row are the rows of the list's item type whose [ForeignKey(typeof(row type))]
// column holds the row's [PrimaryKey]. With recursive set, the children's own [OneToMany] lists are
// followed too, where their CascadeOperations allow it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        /// <summary>The rows of T matching <paramref name="filter"/> (all if null), each with its [OneToMany] lists filled.</summary>
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null,
            bool recursive = false) where T : new()
        {
            var table = conn.Table<T>();
            var rows = (filter == null ? table : table.Where(filter)).ToList();
            foreach (var row in rows)
                Relationships.ReadChildren(conn, row, recursive);
            return rows;
        }
    }

    public static class WriteOperations
    {
        /// <summary>Inserts the row, then the rows of its [OneToMany] lists with their foreign key set to its primary key.</summary>
        public static void InsertWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            conn.RunInTransaction(() =>
            {
                conn.Insert(element);
                Relationships.InsertChildren(conn, element, recursive);
            });
        }
    }

    internal static class Relationships
    {
        internal static void ReadChildren(SQLiteConnection conn, object row, bool recursive)
        {
            foreach (var relation in OneToMany(row.GetType()))
            {
                var childMapping = conn.GetMapping(relation.ChildType);
                var foreignKey = childMapping.FindColumnWithPropertyName(relation.ForeignKey.Name);
                var children = conn.Query(childMapping,
                    $"select * from \"{childMapping.TableName}\" where \"{foreignKey.Name}\" = ?",
                    PrimaryKey(conn, row));
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(relation.ChildType));
                foreach (var child in children)
                {
                    if (recursive && relation.Cascade.HasFlag(CascadeOperation.CascadeRead))
                        ReadChildren(conn, child, true);
                    list.Add(child);
                }

                relation.List.SetValue(row, list);
            }
        }

        internal static void InsertChildren(SQLiteConnection conn, object row, bool recursive)
        {
            foreach (var relation in OneToMany(row.GetType()))
            {
                if (!(relation.List.GetValue(row) is IEnumerable children))
                    continue;
                var key = PrimaryKey(conn, row);
                var keyType = Nullable.GetUnderlyingType(relation.ForeignKey.PropertyType) ?? relation.ForeignKey.PropertyType;
                foreach (var child in children.Cast<object>().ToList())
                {
                    relation.ForeignKey.SetValue(child, key == null ? null : Convert.ChangeType(key, keyType));
                    conn.Insert(child);
                    if (recursive && relation.Cascade.HasFlag(CascadeOperation.CascadeInsert))
                        InsertChildren(conn, child, true);
                }
            }
        }

        private static object PrimaryKey(SQLiteConnection conn, object row)
        {
            var pk = conn.GetMapping(row.GetType()).PK
                ?? throw new InvalidOperationException($"{row.GetType().Name} has no [PrimaryKey] for its children to point at.");
            return pk.GetValue(row);
        }

        private sealed class Relation
        {
            public PropertyInfo List;
            public Type ChildType;
            public PropertyInfo ForeignKey;
            public CascadeOperation Cascade;
        }

        /// <summary>The [OneToMany] List&lt;TChild&gt; properties of a row type, each with TChild's foreign key to that type.</summary>
        private static IEnumerable<Relation> OneToMany(Type parentType)
        {
            foreach (var property in parentType.GetRuntimeProperties())
            {
                var attribute = property.GetCustomAttribute<OneToManyAttribute>(true);
                if (attribute == null)
                    continue;
                var childType = property.PropertyType.IsGenericType &&
                                property.PropertyType.GetGenericTypeDefinition() == typeof(List<>)
                    ? property.PropertyType.GetGenericArguments()[0]
                    : throw new NotSupportedException($"[OneToMany] {parentType.Name}.{property.Name} must be a List<T>.");
                var foreignKey = childType.GetRuntimeProperties().FirstOrDefault(p =>
                        p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType.IsAssignableFrom(parentType) == true)
                    ?? throw new InvalidOperationException(
                        $"{childType.Name} has no [ForeignKey(typeof({parentType.Name}))] property for {parentType.Name}.{property.Name}.");
                yield return new Relation
                {
                    List = property, ChildType = childType, ForeignKey = foreignKey, Cascade = attribute.CascadeOperations
                };
            }
        }
    }
}

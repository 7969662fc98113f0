// Stand-in for SQLiteNetExtensions' read and write operations: one-to-many relations, by reflection over sqlite-net.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite.Net;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        /// <summary>
        /// Returns the rows of T that match the filter (all rows without one), each with the
        /// children of its [OneToMany] lists loaded. Recursive loads the children's children too.
        /// </summary>
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false)
            where T : new()
        {
            var query = conn.Table<T>();
            var elements = (filter == null ? query : query.Where(filter)).ToList();
            foreach (var element in elements)
            {
                conn.GetChildren(element, recursive);
            }

            return elements;
        }

        internal static void GetChildren(this SQLiteConnection conn, object element, bool recursive)
        {
            foreach (var (property, relation) in Relations.OneToMany(element.GetType()))
            {
                var primaryKey = conn.GetMapping(element.GetType()).PK.GetValue(element);
                var childMapping = conn.GetMapping(Relations.ElementType(property));
                var foreignKey = childMapping.FindColumnWithPropertyName(relation.InverseForeignKey);
                var children = conn.Query(childMapping,
                    $"select * from \"{childMapping.TableName}\" where \"{foreignKey.Name}\" = ?", primaryKey);

                var list = (IList)Activator.CreateInstance(property.PropertyType);
                foreach (var child in children)
                {
                    if (recursive)
                    {
                        conn.GetChildren(child, true);
                    }
                    list.Add(child);
                }
                property.SetValue(element, list);
            }
        }
    }

    public static class WriteOperations
    {
        /// <summary>
        /// Inserts the element, then the children of its [OneToMany] lists that cascade inserts,
        /// each with its foreign key set to the element's primary key. Recursive goes on into the
        /// children's own relations.
        /// </summary>
        public static void InsertWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            conn.Write(element, true, recursive, false);
        }

        /// <summary>
        /// As InsertWithChildren, replacing the rows that have the same primary key.
        /// </summary>
        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            conn.Write(element, true, recursive, true);
        }

        private static void Write(this SQLiteConnection conn, object element, bool withChildren, bool recursive, bool replace)
        {
            var mapping = conn.GetMapping(element.GetType());
            if (replace)
            {
                conn.InsertOrReplace(element);
            }
            else
            {
                conn.Insert(element);
            }

            if (!withChildren)
            {
                return;
            }

            foreach (var (property, relation) in Relations.OneToMany(element.GetType()))
            {
                if (!relation.CascadeOperations.HasFlag(CascadeOperation.CascadeInsert) || !(property.GetValue(element) is IEnumerable children))
                {
                    continue;
                }

                // The children's table may not exist yet (fresh install): create it as DatabaseAccess does.
                var childType = Relations.ElementType(property);
                conn.CreateTable(childType, conn.GetMapping(childType).CreateFlags);
                var primaryKey = mapping.PK.GetValue(element);
                foreach (var child in children)
                {
                    var foreignKey = child.GetType().GetProperty(relation.InverseForeignKey);
                    foreignKey.SetValue(child, Convert.ChangeType(primaryKey, foreignKey.PropertyType));
                    conn.Write(child, recursive, recursive, replace);
                }
            }
        }
    }

    internal static class Relations
    {
        internal static IEnumerable<(PropertyInfo, OneToManyAttribute)> OneToMany(Type type)
        {
            return type.GetProperties()
                .Select(p => (p, p.GetCustomAttribute<OneToManyAttribute>(true)))
                .Where(r => r.Item2 != null);
        }

        internal static Type ElementType(PropertyInfo property)
        {
            return property.PropertyType.GetGenericArguments()[0];
        }
    }
}

/*
 * Generic SQLite repository for any entity type T. Each public method opens its own connection
 * through CheckDataBaseFile, which gets it from the ISqLite service and creates T's table first.
 * It then runs one sqlite-net or SQLiteNetExtensions call and disposes the connection. Errors go
 * to the ILogService and are swallowed: reads return an empty list or null and writes do nothing,
 * so callers cannot tell a failure from an empty result.
 */
using System;
using System.Collections.Generic;
using Telnorex.DataAccess.Interfaces;
using SQLiteNetExtensions.Extensions;
using Xamarin.Forms;

namespace Telnorex.DataAccess.Databases
{
	public class DatabaseAccess<T> : IDatabaseAccess<T> where T : Entities.EntityBase, new ()
	{
	    public List<T> GetItems()
	    {
	        using (var connection = this.CheckDataBaseFile())
	        {
	            try
	            {
	                // A null filter selects every row, and false loads only T's direct relations,
	                // not children of children.
	                return connection.GetAllWithChildren<T>(null,false);
	            }
	            catch (Exception ex)
	            {
	                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
	                return new List<T>();
	            }
	        }
	    }
        
        public T GetItem(int id)
	    {
            using (var connection = this.CheckDataBaseFile())
            {
                try
                {
                    return connection.Get<T>(id);
                }
                catch (Exception ex)
                {
                    // A missing id makes Get throw, and so does a null connection from
                    // CheckDataBaseFile, so both cases end here and return null.
                    DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                    return null;
                }
            }
        }

        public void InsertItem(T item, bool withChildren = false)
	    {
            using (var connection = this.CheckDataBaseFile())
            {
                try
                {
                    if (withChildren)
                    {
                        // The true flag makes the insert recursive, so related objects of the
                        // children are written as well.
                        connection.InsertWithChildren(item,true);
                    }
                    else
                    {
                        connection.Insert(item);
                    }

                }
                catch (Exception ex)
                {
                    DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                }
            }
        }

        public void InsertItems(IEnumerable<T> items, bool withChildren = false)
        {
            using (var connection = this.CheckDataBaseFile())
            {
                // Each item goes through InsertItem with its own connection and try, so a failing
                // item is logged and the rest are still inserted. Items itself must not be null,
                // because this loop is outside any try.
                foreach (var item in items)
                {
                    this.InsertItem(item, withChildren);
                }          
            }
        }

        public void DeleteItem(int id)
	    {
            using (var connection = this.CheckDataBaseFile())
            {
                try
                {
                    // Deletes by primary key; an id with no matching row deletes nothing.
                    connection.Delete<T>(id);
                }
                catch (Exception ex)
                {
                    DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                }
            }
        }

        public void DeleteAllItems()
	    {
            using (var connection = this.CheckDataBaseFile())
            {
                try
                {
                    // Empties T's table but keeps the table itself.
                    connection.DeleteAll<T>();
                }
                catch (Exception ex)
                {
                    DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Returns a connection with T's table in place, or null after logging when the service or
        /// table creation fails. The caller owns the returned connection and disposes it.
        /// </summary>
        private SQLite.Net.SQLiteConnection CheckDataBaseFile()
        {
            SQLite.Net.SQLiteConnection connection = null;
            try
            {
                var sqlite = DependencyService.Get<ISqLite>();
                connection = sqlite.GetConnection();
                
                // CreateTable leaves an existing table in place, so running it before every
                // operation lets the first query on a new database find the table.
                connection.CreateTable<T>();
                return connection;
            }
            catch (Exception ex)
            {
                DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                // Closes a connection that opened before CreateTable failed, so it is not left
                // open.
                connection?.Dispose();
                return null;
            }
        }

        public void InsertOrReplaceItem(T item, bool withChildren = false)
        {
            using (var connection = this.CheckDataBaseFile())
            {
                try
                {
                    // Unlike InsertItem, no recursive flag is passed here.
                    if (withChildren)
                    {
                        connection.InsertOrReplaceWithChildren(item);
                    }
                    else
                    {
                        // Replaces the row whose primary key equals item.Id, or inserts a new one
                        // when none matches.
                        connection.InsertOrReplace(item);
                    }

                }
                catch (Exception ex)
                {
                    DependencyService.Get<ILogService>().WriteLog(ex.ToString());
                }
            }
        }
    }
}

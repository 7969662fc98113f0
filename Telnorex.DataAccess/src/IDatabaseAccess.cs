/*
 * Contract for the per-type repository in DatabaseAccess. InsertItem and InsertItems have no
 * default here, so callers using this interface must pass withChildren.
 */
using System.Collections.Generic;

namespace Telnorex.DataAccess.Databases
{
	public interface IDatabaseAccess<T>
	{
	    T GetItem(int id);

        List<T> GetItems();

        void InsertItem(T item, bool withChildren);

        void InsertItems(IEnumerable<T> items, bool withChildren);

        void DeleteItem(int id);

        void DeleteAllItems();

        /// <summary>
        /// Only this member lets interface callers omit withChildren, which then means false.
        /// </summary>
        void InsertOrReplaceItem(T item, bool withChildren = false);

    }
}

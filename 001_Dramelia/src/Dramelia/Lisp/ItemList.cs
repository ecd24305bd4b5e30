/*
 * Holds an ordered, growing list of items as a Lisp value. c appends an item, _Deleted returns the
 * count, the indexer reads and replaces items by position, and enumeration walks them in order. It
 * prints as a parenthesised, space-separated form.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Dramelia.Lisp
{
    /// <summary>
    /// The growing item list LispReader collects a parenthesised form into.
    /// c(item) adds, _Deleted is the count.
    /// </summary>
    public class ItemList<T> : LispObject, IEnumerable<T>
    {
        protected List<T> m_items;

        public ItemList()
        {
            m_items = new List<T>();
        }

        /// <summary>
        /// Copies the array's items into a new list, so later changes to the array do not reach
        /// this object.
        /// </summary>
        public ItemList(T[] items)
        {
            m_items = new List<T>(items);
        }

        public void c(T item)
        {
            m_items.Add(item);
        }

        public int _Deleted
        {
            get { return m_items.Count; }
        }

        public T this[int index]
        {
            get { return m_items[index]; }
            set { m_items[index] = value; }
        }

        public override Dramelia.StPL.StObject postCopy()
        {
            base.postCopy();
            // Gives this object a new list holding the same items, so adding to it does not change
            // the object it was copied from; the items themselves stay shared.
            m_items = new List<T>(m_items);
            return this;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override void printOn(StreamWriter writer)
        {
            writer.Write('(');
            for (int i = 0; i < m_items.Count; i++)
            {
                if (i > 0)
                    writer.Write(' ');
                object o = m_items[i];
                if (o is LispObject)
                    ((LispObject)o).printOn(writer);
                else
                    writer.Write(o == null ? "nil" : o.ToString());
            }
            writer.Write(')');
        }
    }
}

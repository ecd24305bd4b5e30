/*
 * Builds Lisp lists out of head and tail cells, reads them back from the archive form LispList
 * writes, and prints them in Lisp notation. Load reads the element count, then the elements, then
 * the final tail. It then links cells from the last element to the first, so the first element
 * ends up at the head.
 */
using System.IO;
using Dramelia.StPL;

namespace Dramelia.Lisp
{
    /// <summary>
    /// A list cell: head and tail. A dotted pair has a tail that is not a list.
    /// </summary>
    public class LispCons : LispList
    {
        protected LispObject m_head;
        protected LispObject m_tail;

        public LispCons()
        {
            m_tail = LispNil.NullList;
        }

        public LispCons(LispObject head, LispObject tail)
        {
            m_head = head;
            // A null tail becomes NullList, so a cell made by this constructor never starts with a
            // null tail.
            m_tail = tail ?? LispNil.NullList;
        }

        public static LispList Head_tail(LispObject head, LispObject tail)
        {
            return new LispCons(head, tail);
        }

        public LispObject head
        {
            get { return m_head; }
            set { m_head = value; }
        }

        public LispObject tail
        {
            get { return m_tail; }
            set { m_tail = value; }
        }

        /// <summary>
        /// Reads a list in the form LispList.writeObject writes; an empty list gives NullList.
        /// </summary>
        public static LispList Load(ObjectReader reader)
        {
            int n = reader.read7BitEncodedInt();
            LispObject[] items = new LispObject[n];
            for (int i = 0; i < n; i++)
                items[i] = LispList.ReadElement(reader);
            LispObject list = LispList.ReadElement(reader);
            if (n == 0)
                return list as LispList ?? LispNil.NullList;
            // Cells are built back to front: for items a and b with tail nil, the loop makes (b)
            // first, then (a b).
            for (int i = n - 1; i >= 0; i--)
                list = new LispCons(items[i], list);
            return (LispList)list;
        }

        public override void readObject(ObjectReader reader)
        {
            // When the archive holds an empty list, Load returns NullList, the cast gives null,
            // and this cell keeps its old head and tail.
            LispCons c = Load(reader) as LispCons;
            if (c != null)
            {
                m_head = c.m_head;
                m_tail = c.m_tail;
            }
        }

        public override void printOn(StreamWriter writer)
        {
            writer.Write('(');
            LispObject o = this;
            bool first = true;
            while (o is LispCons)
            {
                if (!first)
                    writer.Write(' ');
                first = false;
                LispCons c = (LispCons)o;
                PrintElement(writer, c.m_head);
                o = c.m_tail;
            }
            // A tail that is neither a cell nor nil makes a dotted pair: head 1 with tail 2 prints
            // as (1 . 2).
            if (o != null && !o.isNil())
            {
                writer.Write(" . ");
                PrintElement(writer, o);
            }
            writer.Write(')');
        }

        private static void PrintElement(StreamWriter writer, LispObject o)
        {
            if (o == null)
                writer.Write("nil");
            else
                o.printOn(writer);
        }
    }
}

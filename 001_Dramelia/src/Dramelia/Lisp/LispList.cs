using System.Collections;
using System.Collections.Generic;
using Dramelia.StPL;

namespace Dramelia.Lisp
{
    /// <summary>
    /// A list: either a LispCons cell or the empty list LispNil.NullList. Enumerating gives the
    /// heads of the cells up to the first tail that is not a cell.
    /// </summary>
    public abstract class LispList : LispObject, IEnumerable<LispObject>
    {
        // Element tags of the archive form written by writeObject and read by LispCons.Load.
        internal const byte NilElement = 0;
        internal const byte TrueElement = 1;
        internal const byte FalseElement = 2;
        internal const byte ListElement = 3;
        internal const byte ObjectElement = 4;

        public override bool isList() { return true; }

        public int count()
        {
            int n = 0;
            for (LispCons c = this as LispCons; c != null; c = c.tail as LispCons)
                n++;
            return n;
        }

        public IEnumerator<LispObject> GetEnumerator()
        {
            for (LispCons c = this as LispCons; c != null; c = c.tail as LispCons)
                yield return c.head;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Archive form: 7-bit element count, each element, then the tail after the last cell
        /// (nil for a proper list).
        /// </summary>
        public override void writeObject(ObjectWriter writer)
        {
            writer.write7BitEncodedInt(count());
            LispObject rest = this;
            for (LispCons c = this as LispCons; c != null; c = c.tail as LispCons)
            {
                WriteElement(writer, c.head);
                rest = c.tail;
            }
            WriteElement(writer, rest is LispCons ? null : rest);
        }

        internal static void WriteElement(ObjectWriter writer, LispObject o)
        {
            if (o == null || o.isNil())
                writer.write(NilElement);
            else if (o is LispBoolean)
                writer.write(((LispBoolean)o).value ? TrueElement : FalseElement);
            else if (o is LispList)
            {
                writer.write(ListElement);
                o.writeObject(writer);
            }
            else
            {
                writer.write(ObjectElement);
                writer.write(o, false);
            }
        }

        internal static LispObject ReadElement(ObjectReader reader)
        {
            byte tag = reader.readByte();
            switch (tag)
            {
                case NilElement: return LispNil.NullList;
                case TrueElement: return LispBoolean.True;
                case FalseElement: return LispBoolean.False;
                case ListElement: return LispCons.Load(reader);
                case ObjectElement: return reader.read<LispObject>();
            }
            throw new System.IO.InvalidDataException("Bad Lisp element tag: " + tag);
        }
    }
}

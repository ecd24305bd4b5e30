/*
 * Wraps a Ge2dPoint as a Lisp value that converts implicitly to Ge2dPoint, compares within
 * Tolerance2.Tol, and prints and archives through the wrapped point's own methods.
 */
using System.IO;
using Dramelia.StPL;

namespace Dramelia.Lisp
{
    public class Lisp2dPoint : LispObject
    {
        protected Ge2dPoint m_point;

        public Lisp2dPoint()
        {
        }

        public Lisp2dPoint(double x, double y)
        {
            m_point.x = x;
            m_point.y = y;
        }

        public static implicit operator Ge2dPoint(Lisp2dPoint o)
        {
            return o.m_point;
        }

        public override bool Equals(object o)
        {
            Lisp2dPoint p = o as Lisp2dPoint;
            return p != null && m_point.Equals(ref p.m_point, Tolerance2.Tol);
        }

        public override int GetHashCode()
        {
            // Every point hashes to 0, so any two points that Equals treats as equal within
            // tolerance always land in the same hash bucket.
            return 0;
        }

        public override string ToString()
        {
            return m_point.ToString();
        }

        public override void printOn(StreamWriter writer)
        {
            m_point.printOn(writer);
        }

        /// <summary>
        /// Archives only the coordinates, through the raw stream inside the object writer;
        /// readObject reads them back the same way.
        /// </summary>
        public override void writeObject(ObjectWriter writer)
        {
            m_point.writeTo(writer.writer);
        }

        public override void readObject(ObjectReader reader)
        {
            m_point.readFrom(reader.reader);
        }

        public override bool isPoint()
        {
            return true;
        }
    }
}

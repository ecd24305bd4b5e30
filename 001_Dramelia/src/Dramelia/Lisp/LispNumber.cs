/*
 * Base of the Lisp numbers: subclasses supply int, long and double views and a negation, and
 * equality and hashing rest on those views.
 */
using System.IO;

namespace Dramelia.Lisp
{
    public abstract class LispNumber : LispObject
    {
        public abstract int intValue();
        public abstract long longValue();
        public abstract double doubleValue();
        public abstract LispNumber negate();

        public override bool isNumber() { return true; }

        /// <summary>
        /// Equal when of the same class and value.
        /// </summary>
        public override bool Equals(object o)
        {
            LispNumber n = o as LispNumber;
            // Classes must match, so LispInteger 3 never equals LispLong 3; the long check
            // separates LispLong 2^53 from 2^53 + 1, whose doubles are the same.
            return n != null && n.GetType() == GetType() && n.doubleValue().Equals(doubleValue()) && n.longValue() == longValue();
        }

        public override int GetHashCode()
        {
            return doubleValue().GetHashCode();
        }

        public override void printOn(StreamWriter writer)
        {
            writer.Write(ToString());
        }

    }
}

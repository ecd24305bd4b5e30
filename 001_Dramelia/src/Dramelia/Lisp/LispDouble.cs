/*
 * Holds a double as a Lisp number, printed so that it parses back to the same value and archived
 * as eight bytes.
 */
using System.Globalization;
using System.IO;

namespace Dramelia.Lisp
{
    public class LispDouble : LispNumber
    {
        protected double m_value;

        public LispDouble()
        {
        }

        public LispDouble(double value)
        {
            m_value = value;
        }

        public double value
        {
            get { return m_value; }
        }

        /// <summary>
        /// The integer casts drop the fraction toward zero, so -2.7 gives -2.
        /// </summary>
        public override int intValue() { return (int)m_value; }
        public override long longValue() { return (long)m_value; }
        public override double doubleValue() { return m_value; }
        public override LispNumber negate() { return new LispDouble(-m_value); }

        public override string ToString()
        {
            // "R" keeps every digit needed to round-trip, and the invariant culture always uses a
            // point as the decimal separator, as in 1.5.
            return m_value.ToString("R", CultureInfo.InvariantCulture);
        }

        public override void writeTo(BinaryWriter writer)
        {
            writer.Write(m_value);
        }

        public override void readFrom(BinaryReader reader)
        {
            m_value = reader.ReadDouble();
        }
    }
}

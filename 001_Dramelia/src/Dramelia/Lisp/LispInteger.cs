/*
 * Holds a 32-bit int as a Lisp number, printed in the invariant culture and archived as four
 * little-endian bytes.
 */
using System.Globalization;
using System.IO;

namespace Dramelia.Lisp
{
    public class LispInteger : LispNumber
    {
        protected int m_value;

        public LispInteger()
        {
        }

        public LispInteger(int value)
        {
            m_value = value;
        }

        public int value
        {
            get { return m_value; }
        }

        public override int intValue() { return (int)m_value; }
        public override long longValue() { return m_value; }
        /// <summary>
        /// Every int converts to long and double without loss, so all three accessors agree.
        /// </summary>
        public override double doubleValue() { return m_value; }
        public override LispNumber negate() { return new LispInteger(-m_value); }

        public override string ToString()
        {
            // The invariant culture keeps the minus sign a plain '-' whatever the current culture
            // is, as in -1234.
            return m_value.ToString(CultureInfo.InvariantCulture);
        }

        public override void writeTo(BinaryWriter writer)
        {
            writer.Write(m_value);
        }

        public override void readFrom(BinaryReader reader)
        {
            m_value = reader.ReadInt32();
        }
    }
}

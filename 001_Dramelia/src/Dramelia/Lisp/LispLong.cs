/*
 * Holds a 64-bit long as a Lisp number, printed in the invariant culture and archived as eight
 * little-endian bytes.
 */
using System.Globalization;
using System.IO;

namespace Dramelia.Lisp
{
    public class LispLong : LispNumber
    {
        protected long m_value;

        public LispLong()
        {
        }

        public LispLong(long value)
        {
            m_value = value;
        }

        public long value
        {
            get { return m_value; }
        }

        public override int intValue() { return (int)m_value; }
        public override long longValue() { return m_value; }
        /// <summary>
        /// Above 2^53 a double cannot hold every long, so 9007199254740993 converts to
        /// 9007199254740992.
        /// </summary>
        public override double doubleValue() { return m_value; }
        public override LispNumber negate() { return new LispLong(-m_value); }

        public override string ToString()
        {
            return m_value.ToString(CultureInfo.InvariantCulture);
        }

        public override void writeTo(BinaryWriter writer)
        {
            writer.Write(m_value);
        }

        public override void readFrom(BinaryReader reader)
        {
            // Expects the eight bytes writeTo produced, in the same order.
            m_value = reader.ReadInt64();
        }
    }
}

/*
 * Holds a float as a Lisp number, archived as four bytes and printed in round-trip form with the
 * invariant culture.
 */
using System.Globalization;
using System.IO;

namespace Dramelia.Lisp
{
    public class LispFloat : LispNumber
    {
        protected float m_value;

        public LispFloat()
        {
        }

        public LispFloat(float value)
        {
            m_value = value;
        }

        public float value
        {
            get { return m_value; }
        }

        /// <summary>
        /// The integer casts drop the fraction toward zero, so 3.9f gives 3.
        /// </summary>
        public override int intValue() { return (int)m_value; }
        public override long longValue() { return (long)m_value; }
        /// <summary>
        /// Widening to double keeps the float's binary value, so 0.1f reads as about 0.10000000149
        /// rather than 0.1.
        /// </summary>
        public override double doubleValue() { return m_value; }
        public override LispNumber negate() { return new LispFloat(-m_value); }

        public override string ToString()
        {
            return m_value.ToString("R", CultureInfo.InvariantCulture);
        }

        public override void writeTo(BinaryWriter writer)
        {
            writer.Write(m_value);
        }

        public override void readFrom(BinaryReader reader)
        {
            m_value = reader.ReadSingle();
        }
    }
}

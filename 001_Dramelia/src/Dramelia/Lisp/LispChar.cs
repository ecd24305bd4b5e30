/*
 * Holds one character as a Lisp value, comparing and hashing by that character and printing it
 * with a leading $.
 */
using System.IO;

namespace Dramelia.Lisp
{
    public class LispChar : LispObject
    {
        protected char m_value;

        public LispChar()
        {
        }

        public LispChar(char value)
        {
            m_value = value;
        }

        public char value
        {
            get { return m_value; }
        }

        public override string ToString()
        {
            return m_value.ToString();
        }

        public override bool Equals(object o)
        {
            LispChar c = o as LispChar;
            return c != null && c.m_value == m_value;
        }

        public override int GetHashCode()
        {
            return m_value.GetHashCode();
        }

        public override void printOn(StreamWriter writer)
        {
            // The $ prefix matches the xDollar class that SymbolTable gives to '$', so 'a' prints
            // as $a.
            writer.Write('$');
            writer.Write(m_value);
        }

        public override void writeTo(BinaryWriter writer)
        {
            // BinaryWriter encodes the char with the writer's encoding, so readFrom needs a reader
            // that uses the same encoding.
            writer.Write(m_value);
        }

        public override void readFrom(BinaryReader reader)
        {
            m_value = reader.ReadChar();
        }
    }
}

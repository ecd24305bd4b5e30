/*
 * Holds a Lisp true or false value, printed as true or false and archived as one byte.
 */
using System.IO;

namespace Dramelia.Lisp
{
    public class LispBoolean : LispObject
    {
        /// <summary>
        /// From hands out these two shared instances instead of creating new ones.
        /// </summary>
        public static readonly LispBoolean True = new LispBoolean(true);
        public static readonly LispBoolean False = new LispBoolean(false);

        protected bool m_value;

        /// <summary>
        /// The constructors are protected, so outside code gets instances only through True, False
        /// and From, or through a subclass.
        /// </summary>
        protected LispBoolean()
        {
        }

        protected LispBoolean(bool value)
        {
            m_value = value;
        }

        public static LispBoolean From(bool value)
        {
            return value ? True : False;
        }

        public bool value
        {
            get { return m_value; }
        }

        public override void printOn(StreamWriter writer)
        {
            writer.Write(m_value ? "true" : "false");
        }

        public override void writeTo(BinaryWriter writer)
        {
            writer.Write(m_value);
        }

        public override void readFrom(BinaryReader reader)
        {
            m_value = reader.ReadBoolean();
        }
    }
}

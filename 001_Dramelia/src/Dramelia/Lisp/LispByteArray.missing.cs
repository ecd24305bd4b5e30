/*
 * Gives LispByteArray its constructors, a packed text form and its binary archive form, which
 * writes the length as a 7-bit encoded int ahead of the raw bytes.
 */
using System.IO;
using System.Text;
using Dramelia.StPL;

namespace Dramelia.Lisp
{
    public partial class LispByteArray
    {
        public LispByteArray()
        {
            m_byteArray = new byte[0];
        }

        public LispByteArray(int size)
        {
            m_byteArray = new byte[size];
        }

        /// <summary>
        /// The 6-bit text form FromPackedString reads: four characters per three bytes.
        /// </summary>
        public string asPackedString()
        {
            int size = m_byteArray.Length;
            if (size == 0)
                return string.Empty;
            // Every three bytes, including a final partial group, take four characters: 5 bytes
            // give (5 + 2) / 3 * 4 = 8.
            LispByteArray chars = new LispByteArray((size + 2) / 3 * 4);
            pack(1, chars, 1);
            StringBuilder text = new StringBuilder(chars.size());
            // Each packed byte becomes the char with the same code.
            foreach (byte b in chars.m_byteArray)
                text.Append((char)b);
            return text.ToString();
        }

        public override void writeTo(BinaryWriter writer)
        {
            StObject.Write7BitEncodedInt(writer, m_byteArray.Length);
            writer.Write(m_byteArray);
        }

        public override void readFrom(BinaryReader reader)
        {
            m_byteArray = reader.ReadBytes(StObject.Read7BitEncodedInt(reader));
        }
    }
}

/*
 * Wraps a byte array indexed from 1 and converts it to and from a text form that carries 3 bytes
 * in every 4 characters. FromPixels lays out ints as 4 bytes each, high byte first.
 * FromPackedString sizes the array from the string length and its last character, then unpack
 * decodes it group by group. pack encodes in the other direction and marks a trailing partial
 * group in the last character. printOn writes asPackedString inside a fromPackedString:
 * expression.
 */
using System.IO;

namespace Dramelia.Lisp
{
    public partial class LispByteArray : LispObject
    {
        /// <summary>
        /// Backing store; the public indexer reads it from 1.
        /// </summary>
        protected byte[] m_byteArray;
        public LispByteArray copy()
        {
            return (LispByteArray)Clone();
        }

        /// <summary>
        /// Shallow: the copy shares m_byteArray with this object.
        /// </summary>
        public LispByteArray clone()
        {
            return (LispByteArray)MemberwiseClone();
        }
        public static LispByteArray FromPixels(int[] ints)
        {
            int num, num3;            
            int num4, num5;
            num4 = ints.Length;
            LispByteArray lispByteArray = new LispByteArray(num4 * 4);
            num = 0;
            if (0 < num4)
            {
                do
                {
                    num3 = ints[num];
                    // num5 - 1 is num * 4, so ints[num] fills bytes num*4 to num*4+3, high byte
                    // first: 0x11223344 becomes 11 22 33 44.
                    num5 = num * 4 + 1;
                    lispByteArray.m_byteArray[num5 - 1] = (byte)(num3 >> 24);
                    lispByteArray.m_byteArray[num5] = (byte)(num3 >> 16);
                    lispByteArray.m_byteArray[num5 + 1] = (byte)(num3 >> 8);
                    lispByteArray.m_byteArray[num5 + 2] = (byte)num3;
                    num = num + 1;
                } while (num < num4);
            }
            return lispByteArray;
        }

        public static LispByteArray FromPackedString(string packedString)
        {
            int num;
            // Strings of 0 or 1 characters give an empty array.
            int num2 = packedString.Length - 1;
            if (num2 <= 0)
                return new LispByteArray();
            LispByteArray lispByteArray;
            int num3 = (int)packedString[(num2)];
            // Every 4 characters carry 3 bytes: 9 characters give num2 = 8, and 8 * 0.25 + 0.5 =
            // 2.5 truncates to 2, giving 6 bytes. A last character code of 96 or more adds that
            // code minus 99, so 97 and 98, as pack writes them, remove 2 and 1 bytes.
            num = (int)((int)(num2 * 0.25 + 0.5) * 3.0);
            if (num3 >= 96)
                num = num + (num3 - 99);
            lispByteArray = new LispByteArray(num);
            unpack(1, packedString, 1, lispByteArray);
            return lispByteArray;
        }

        public byte this[int index]
        {
            get
            {
                // Index 1 is the first byte; 0 or size() + 1 throws.
                return m_byteArray[((index) - 1)];
            }
            set
            {
                m_byteArray[((index) - 1)] = value;
            }
        }

        public int size()
        {
            return m_byteArray.Length;
        }

        public byte[] asBytes()
        {
            int num, num2;
            num2 = m_byteArray.Length;
            // Copies element by element into a new array, so changing the result leaves this
            // object's bytes unchanged.
            byte[] array = new byte[num2];
            num = 0;
            if (0 < num2)
            {
                do
                {
                    array[num] = m_byteArray[num];
                    num = num + 1;
                } while (num < num2);
            }
            return array;
        }

        public override void printOn(StreamWriter writer)
        {
            writer.Write("(LispByteArray fromPackedString: '");
            writer.Write(asPackedString());
            writer.Write("')");
        }

        private static void unpack(int fromIndex, string fromString,
            int toIndex, LispByteArray toByteArray)
        {
            int num;
            int num3 = fromIndex;
            int num5;
            int num6 = toByteArray.size();
            // An empty target writes nothing.
            if (fromIndex <= num6)
            {
                num5 = toIndex + 1;
                do
                {
                    // fromIndex is the 1-based byte to start writing at; with toIndex 1 the first
                    // group reads string positions 0 to 3. The low 6 bits of four characters form
                    // a 24-bit value that is split into up to 3 bytes, and writing stops at
                    // size(): for size 4, the second group writes only byte 4.
                    num = (fromString[num5 - 2] & 63) << 18;
                    num = num + (fromString[num5 - 1] & 63) * 4096;
                    num = num + (fromString[num5] & 63) * 64;
                    num = num + (fromString[num5 + 1] & 63);
                    num5 = num5 + 4;
                    toByteArray[num3] = (byte)(num >> 16);
                    if (num3 < num6)
                    {
                        toByteArray[num3 + 1] = (byte)(num >> 8);
                        if (num3 + 1 < num6)
                            toByteArray[num3 + 1 + 1] = (byte)num;
                    }
                    num3 = num3 + 3;
                } while (num3 <= num6);
            }
        }

        private void pack(int fromIndex, LispByteArray toByteArray, int toIndex)
        {
            int num;
            int num2 = fromIndex;
            int num3, num4;
            int num5 = toIndex;
            num3 = size();
            if (fromIndex <= num3)
            {
                num4 = toIndex + 2;
                do
                {
                    // Bytes past size() count as zero, so a final partial group still produces 4
                    // characters.
                    num = (int)this[num2] << 16;
                    if (num2 < num3)
                    {
                        num = num + (int)this[num2 + 1] * 256;
                        if (num2 + 1 < num3)
                            num = num + (int)this[num2 + 1 + 1];
                    }
                    // After an XOR with a fixed constant, each 6-bit field plus 32 is written,
                    // giving character codes 32 to 95.
                    num = num ^ 8521760;
                    num2 = num2 + 3;
                    toByteArray[num5] = (byte)((num >> 18) + 32);
                    toByteArray[num4 - 1] = (byte)((num >> 12 & 63) + 32);
                    toByteArray[num4] = (byte)((num >> 6 & 63) + 32);
                    toByteArray[num4 + 1] = (byte)((num & 63) + 32);
                    num5 = num5 + 4;
                    num4 = num4 + 4;
                } while (num2 <= num3);
            }
            // When size is not a multiple of 3, the last character written is replaced by (32 -
            // size/3) * 3 + size, which equals 96 + size % 3, that is 97 or 98. For size 4, that
            // character held only unused low bits of the final group.
            int num6 = num3 / 3;
            if (num3 - num6 * 3 != 0)
                toByteArray[num5 - 1] = (byte)((32 - num6) * 3 + num3);
        }
    }
}

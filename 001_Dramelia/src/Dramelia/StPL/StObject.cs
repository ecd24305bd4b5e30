/*
 * Base for objects that print themselves as text, copy themselves and archive to binary streams.
 * ToString renders printOn into a buffer and decodes it with StSystem.Encoding; Clone makes a
 * shallow copy under GlobalLocker and lets postCopy adjust the copy. The static helpers fix the
 * wire format: 7-bit variable-length integers, strings where null travels as a zero length, and
 * length-prefixed blocks that a reader can step past whole.
 */
using System;
using System.IO;
using System.Text;
namespace Dramelia.StPL
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false,
    Inherited = false)]
    public class TypeVersionAttribute : Attribute
    {
        private int version;

        public TypeVersionAttribute(int version)
        {
            this.version = version;
        }

        public int Version
        {
            get
            {
                return this.version;
            }
        }
    }

	public abstract class StObject : IDependentListener, ICloneable, IPrintable, IArchivable
	{
		/// <summary>
		/// Clone holds this lock around every copy, so clones on different threads run one at a
		/// time.
		/// </summary>
		public static object GlobalLocker = new object();

		public static object GlobalLocker2 = new object();

		public static object GlobalLocker3 = new object();

		public static object GlobalLocker4 = new object();

		public static object GlobalLocker5 = new object();

		public static object GuiLocker = new object();

		public StObject Duplicate()
		{
			return (StObject)this.Clone();
		}

		public StObject clone()
		{
			return (StObject)this.MemberwiseClone();
		}

		public override string ToString()
		{
			string str;
			MemoryStream memoryStream = new MemoryStream();
			using (StreamWriter streamWriter = new StreamWriter(memoryStream, StSystem.Encoding))
			{
				this.printOn(streamWriter);
				streamWriter.Flush();
				byte[] bytes = memoryStream.ToArray();
				// Skips the preamble bytes that StreamWriter may write first; Math.Min keeps start
				// within the buffer when fewer bytes were written.
				int start = Math.Min(StSystem.Encoding.GetPreamble().Length, bytes.Length);
				str = StSystem.Encoding.GetString(bytes, start, bytes.Length - start);
			}
			return str;
		}

		public virtual object Clone()
		{
			object obj;
			using (new Lock(StObject.GlobalLocker))
			{
				// postCopy runs on the new copy while the lock is still held; the base version
				// returns the copy unchanged.
				obj = ((StObject)this.MemberwiseClone()).postCopy();
			}
			return obj;
		}

		public virtual StObject postCopy()
		{
			return this;
		}

		public virtual void printOn(StreamWriter writer)
		{
			writer.Write("a ");
			writer.Write(base.GetType().Name);
		}

		public virtual void writeObject(ObjectWriter writer)
		{
			this.writeTo(writer.writer);
		}

		public virtual void writeTo(BinaryWriter writer)
		{
		}

		public virtual void readObject(ObjectReader reader)
		{
			this.readFrom(reader.reader);
		}

		public virtual void readFrom(BinaryReader reader)
		{
		}

		public virtual void update(DependentEvent evt)
		{
		}

		/// <summary>
		/// Each byte carries seven bits, low bits first, with the high bit set on every byte but
		/// the last: 300 gives 0xAC then 0x02, and a negative value, read as uint, takes five
		/// bytes.
		/// </summary>
		public static void Write7BitEncodedInt(BinaryWriter writer, int output)
		{
			uint num = (uint)output;
			if (num >= 128)
			{
				do
				{
					writer.Write((byte)(num | 128));
					num = num >> 7;
				}
				while (num >= 128);
			}
			writer.Write((byte)num);
		}

		public static void WriteString(BinaryWriter writer, string aString)
		{
			if (aString != null)
			{
				writer.Write(aString);
				return;
			}
			// A null string is written as a lone zero byte, the same bytes as an empty string's
			// zero length prefix, so ReadString turns both back into null.
			writer.Write((byte)0);
		}

		public static void WriteVersionNumber(BinaryWriter writer, int output)
		{
			StObject.Write7BitEncodedInt(writer, output);
		}

		public static void WriteToBlock(BinaryWriter block, BinaryWriter writer)
		{
			block.Flush();
			int length = (int)block.BaseStream.Length;
			StObject.Write7BitEncodedInt(writer, length);
			((MemoryStream)block.BaseStream).WriteTo(writer.BaseStream);
		}

		/// <summary>
		/// Writes what write puts out as one length-prefixed block (see WriteToBlock).
		/// </summary>
		public static void WriteBlock(BinaryWriter writer, Action<BinaryWriter> write)
		{
			using (MemoryStream ms = new MemoryStream())
			using (BinaryWriter block = new BinaryWriter(ms, StSystem.Encoding))
			{
				write(block);
				WriteToBlock(block, writer);
			}
		}

		/// <summary>
		/// Takes one length-prefixed block from reader and parses it with read, so the reader stays
		/// in step whatever the block holds; a block that ends early keeps what was read.
		/// </summary>
		public static void ReadBlock(BinaryReader reader, Action<BinaryReader> read)
		{
			// Reads the length prefix, then exactly that many bytes, so the outer reader ends past
			// the block even if read uses fewer bytes.
			using (MemoryStream ms = new MemoryStream(reader.ReadBytes(Read7BitEncodedInt(reader))))
			using (BinaryReader block = new BinaryReader(ms, StSystem.Encoding))
			{
				try
				{
					read(block);
				}
				catch (EndOfStreamException)
				{
				}
			}
		}

		public static int Read7BitEncodedInt(BinaryReader reader)
		{
			int num;
			int num1 = 0;
			num = 0;
			while (true)
			{
				byte num2 = reader.ReadByte();
				// Each byte adds its low 7 bits at the next shift: 0xAC, 0x02 gives 44 | 2 << 7 =
				// 300.
				num1 = num1 | (num2 & 127) << (num & 31);
				num = num + 7;
				if ((byte)(num2 & 128) == 0)
				{
					break;
				}
			}
			return num1;
		}

		public static string ReadString(BinaryReader reader)
		{
			string str = reader.ReadString();
			if (string.IsNullOrEmpty(str))
			{
				return null;
			}
			return str;
		}

		public static int ReadVersionNumber(BinaryReader reader)
		{
			return StObject.Read7BitEncodedInt(reader);
		}
	}
}

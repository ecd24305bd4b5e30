using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace Dramelia.StPL
{
    /// <summary>
    /// Writes objects and primitives to an archive stream. An object record is a tag byte
    /// (0 null, 1 shared object, 2 reference to a shared object written before, 3 value object),
    /// then for 1 and 3 the type (7-bit index into the types met so far, followed by the type name
    /// the first time) and the object's own writeObject data; for 2 the 7-bit index of the shared
    /// object in write order.
    /// </summary>
    public class ObjectWriter : IDisposable
    {
        internal const byte NullRecord = 0;
        internal const byte SharedRecord = 1;
        internal const byte ReferenceRecord = 2;
        internal const byte ValueRecord = 3;

        private BinaryWriter m_writer;
        private Dictionary<object, int> m_uids;
        private Dictionary<Type, int> m_types = new Dictionary<Type, int>();
        private bool m_closed;

        public ObjectWriter(Stream stream, int uidCapacity)
        {
            m_writer = new BinaryWriter(stream, StSystem.Encoding);
            m_uids = new Dictionary<object, int>(Math.Max(uidCapacity, 0), ReferenceComparer.Instance);
        }

        public BinaryWriter writer
        {
            get { return m_writer; }
        }

        public void write(bool value) { m_writer.Write(value); }
        public void write(byte value) { m_writer.Write(value); }
        public void write(sbyte value) { m_writer.Write(value); }
        public void write(short value) { m_writer.Write(value); }
        public void write(ushort value) { m_writer.Write(value); }
        public void write(int value) { m_writer.Write(value); }
        public void write(uint value) { m_writer.Write(value); }
        public void write(long value) { m_writer.Write(value); }
        public void write(ulong value) { m_writer.Write(value); }
        public void write(float value) { m_writer.Write(value); }
        public void write(double value) { m_writer.Write(value); }
        public void write(char value) { m_writer.Write(value); }
        public void write(byte[] value) { m_writer.Write(value); }

        /// <summary>
        /// A null string is written as a zero length and reads back as null.
        /// </summary>
        public void write(string value)
        {
            StObject.WriteString(m_writer, value);
        }

        public void writeString(string value)
        {
            StObject.WriteString(m_writer, value);
        }

        public void write7BitEncodedInt(int value)
        {
            StObject.Write7BitEncodedInt(m_writer, value);
        }

        /// <summary>
        /// Writes a shared object: a second write of the same instance writes only a reference.
        /// </summary>
        public void write(IArchivable obj)
        {
            write(obj, true);
        }

        /// <summary>
        /// shared: true for objects that may be reached more than once (read back as one
        /// instance), false for value objects, which are written in full every time.
        /// </summary>
        public void write(IArchivable obj, bool shared)
        {
            if (obj == null)
            {
                m_writer.Write(NullRecord);
                return;
            }
            if (shared)
            {
                int uid;
                if (m_uids.TryGetValue(obj, out uid))
                {
                    m_writer.Write(ReferenceRecord);
                    StObject.Write7BitEncodedInt(m_writer, uid);
                    return;
                }
                m_uids.Add(obj, m_uids.Count);
                m_writer.Write(SharedRecord);
            }
            else
            {
                m_writer.Write(ValueRecord);
            }
            writeType(obj.GetType());
            obj.writeObject(this);
        }

        private void writeType(Type type)
        {
            int index;
            if (m_types.TryGetValue(type, out index))
            {
                StObject.Write7BitEncodedInt(m_writer, index);
                return;
            }
            index = m_types.Count;
            m_types.Add(type, index);
            StObject.Write7BitEncodedInt(m_writer, index);
            m_writer.Write(type.FullName);
        }

        public void flush()
        {
            if (!m_closed)
                m_writer.Flush();
        }

        /// <summary>
        /// Flushes and closes the writer together with its stream.
        /// </summary>
        public void close()
        {
            if (m_closed)
                return;
            m_closed = true;
            m_writer.Flush();
            m_writer.Close();
        }

        public void Dispose()
        {
            close();
            GC.SuppressFinalize(this);
        }

        internal sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}

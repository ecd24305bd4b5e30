using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace Dramelia.StPL
{
    /// <summary>
    /// Reads what ObjectWriter wrote. Shared objects are numbered in read order, so a reference
    /// record gives back the instance read before.
    /// </summary>
    public class ObjectReader : IDisposable
    {
        private static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();

        private BinaryReader m_reader;
        private List<object> m_objects;
        private List<Type> m_types = new List<Type>();
        private StObject m_root;
        private StObject m_model;
        private StObject m_parent;
        private bool m_closed;

        public ObjectReader(Stream stream, int uidCapacity)
        {
            m_reader = new BinaryReader(stream, StSystem.Encoding);
            m_objects = new List<object>(Math.Max(uidCapacity, 0));
        }

        /// <summary>
        /// The first object record of root's type is read into root instead of a new instance.
        /// </summary>
        public ObjectReader(Stream stream, StObject root, int uidCapacity) : this(stream, uidCapacity)
        {
            m_root = root;
        }

        public BinaryReader reader
        {
            get { return m_reader; }
        }

        /// <summary>
        /// The model being read; set by GbModel.readObject so that its objects can reach it.
        /// </summary>
        public StObject model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        /// <summary>
        /// The composite whose children are being read.
        /// </summary>
        public StObject parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        public bool readBoolean() { return m_reader.ReadBoolean(); }
        public byte readByte() { return m_reader.ReadByte(); }
        public sbyte readSByte() { return m_reader.ReadSByte(); }
        public short readInt16() { return m_reader.ReadInt16(); }
        public ushort readUInt16() { return m_reader.ReadUInt16(); }
        public int readInt32() { return m_reader.ReadInt32(); }
        public uint readUInt32() { return m_reader.ReadUInt32(); }
        public long readInt64() { return m_reader.ReadInt64(); }
        public ulong readUInt64() { return m_reader.ReadUInt64(); }
        public float readSingle() { return m_reader.ReadSingle(); }
        public double readDouble() { return m_reader.ReadDouble(); }
        public char readChar() { return m_reader.ReadChar(); }
        public byte[] readBytes(int count) { return m_reader.ReadBytes(count); }

        /// <summary>
        /// An empty or null string written reads back as null.
        /// </summary>
        public string readString()
        {
            return StObject.ReadString(m_reader);
        }

        public int read7BitEncodedInt()
        {
            return StObject.Read7BitEncodedInt(m_reader);
        }

        /// <summary>
        /// Reads one object record. Typed dynamic because callers take the result both as a
        /// GbObject and as any other archived class.
        /// </summary>
        public dynamic read()
        {
            return readRecord();
        }

        public T read<T>()
        {
            object o = readRecord();
            return o == null ? default(T) : (T)o;
        }

        private object readRecord()
        {
            byte tag = m_reader.ReadByte();
            switch (tag)
            {
                case ObjectWriter.NullRecord:
                    return null;
                case ObjectWriter.ReferenceRecord:
                    {
                        int uid = read7BitEncodedInt();
                        if (uid < 0 || uid >= m_objects.Count)
                            throw new InvalidDataException("Archive refers to an object not read: " + uid);
                        return m_objects[uid];
                    }
                case ObjectWriter.SharedRecord:
                case ObjectWriter.ValueRecord:
                    break;
                default:
                    throw new InvalidDataException("Bad object record tag: " + tag);
            }
            Type type = readType();
            object o;
            if (m_root != null && m_root.GetType() == type)
            {
                o = m_root;
                m_root = null;
            }
            else
            {
                o = CreateInstance(type);
            }
            // Registered before its body is read, so references back to it from inside resolve.
            if (tag == ObjectWriter.SharedRecord)
                m_objects.Add(o);
            IArchivable archivable = o as IArchivable;
            if (archivable == null)
                throw new InvalidDataException("Archived type is not IArchivable: " + type.FullName);
            archivable.readObject(this);
            return o;
        }

        private Type readType()
        {
            int index = read7BitEncodedInt();
            if (index < m_types.Count)
                return m_types[index];
            if (index != m_types.Count)
                throw new InvalidDataException("Bad type index: " + index);
            string name = m_reader.ReadString();
            Type type = FindType(name);
            if (type == null)
                throw new InvalidDataException("Unknown archived type: " + name);
            m_types.Add(type);
            return type;
        }

        private static Type FindType(string name)
        {
            lock (TypeCache)
            {
                Type type;
                if (TypeCache.TryGetValue(name, out type))
                    return type;
                type = typeof(ObjectReader).Assembly.GetType(name) ?? Type.GetType(name);
                if (type == null)
                {
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = assembly.GetType(name);
                        if (type != null)
                            break;
                    }
                }
                if (type != null)
                    TypeCache[name] = type;
                return type;
            }
        }

        /// <summary>
        /// Uses the parameterless constructor (of any access); a class without one is created
        /// uninitialized and must set itself up in readObject.
        /// </summary>
        private static object CreateInstance(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return FormatterServices.GetUninitializedObject(type);
        }

        public void close()
        {
            if (m_closed)
                return;
            m_closed = true;
            m_reader.Close();
        }

        public void Dispose()
        {
            close();
            GC.SuppressFinalize(this);
        }
    }
}

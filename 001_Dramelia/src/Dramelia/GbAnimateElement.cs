/*
 * Describes one animation step for a named joint: its start offset and length in milliseconds, its
 * direction and whether it repeats, all read by the joint playback code. The same five fields are
 * stored in two formats. writeObject and readObject go through the object streams after a leading
 * version number. writeToSpeed and readFromSpeed go through a block whose byte count readFromSpeed
 * reads first.
 */
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    public class GbAnimateElement : StObject
    {
        protected string m_jointName; // 父链接组合体名称
        /// <summary>
        /// This is the delay from the joint's start tick before the step moves. Until then,
        /// animateParameter yields the starting value.
        /// </summary>
        protected int m_startTime; // 起始时间
        /// <summary>
        /// With zero or a negative value, the joint jumps to its end pose as soon as the offset has
        /// passed.
        /// </summary>
        protected int m_times; // 动画长度时间（毫秒）
        protected bool m_isPositiveDirection; // 动画方向
        protected bool m_isRepeat;

        public new GbAnimateElement Duplicate()
        {
            return (GbAnimateElement)Clone();
        }

        /// <summary>
        /// Every field is a value type or an immutable string, so this shallow copy is independent
        /// of its source.
        /// </summary>
        public GbAnimateElement clone()
        {
            return (GbAnimateElement)MemberwiseClone();
        }

        /// <summary>
        /// src must not be null. All five fields are copied, so the result plays the same way as
        /// src.
        /// </summary>
        public GbAnimateElement(GbAnimateElement src)
        {
            m_jointName = src.m_jointName;
            m_startTime = src.m_startTime;
            m_times = src.m_times;
            m_isPositiveDirection = src.m_isPositiveDirection;
            m_isRepeat = src.m_isRepeat;
        }

        public GbAnimateElement()
        {
            // A default element plays forward once, with no offset and zero length. A joint
            // started with it goes straight to its end pose.
            m_jointName = "";
            m_startTime = 0;
            m_times = 0;
            m_isPositiveDirection = true;
            m_isRepeat = false;
        }

        public string jointName
        {
            get
            {
                return m_jointName;
            }
            set
            {
                m_jointName = value;
            }
        }

        public int startTime
        {
            get
            {
                return m_startTime;
            }
            set
            {
                m_startTime = value;
            }
        }

        public int times
        {
            get
            {
                return m_times;
            }
            set
            {
                m_times = value;
            }
        }

        public bool isPositiveDirection
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_isPositiveDirection;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_isPositiveDirection = value;
            }
        }

        public bool isRepeat
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_isRepeat;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                m_isRepeat = value;
            }
        }

        public override void writeObject(ObjectWriter writer)
        {
            // The leading 0 is a version number that readObject reads and ignores. Readers depend
            // entirely on the fields following in exactly this order.
            writer.write7BitEncodedInt(0);
            writer.writeString(m_jointName);
            writer.write7BitEncodedInt(m_startTime);
            writer.write7BitEncodedInt(m_times);
            writer.write(m_isPositiveDirection);
            writer.write(m_isRepeat);
        }

        public override void readObject(ObjectReader reader)
        {
            reader.read7BitEncodedInt();
            m_jointName = reader.readString();
            m_startTime = reader.read7BitEncodedInt();
            m_times = reader.read7BitEncodedInt();
            m_isPositiveDirection = reader.readBoolean();
            m_isRepeat = reader.readBoolean();
        }

        public virtual void writeToSpeed(BinaryWriter writer)
        {
            // The fields are first written into a private buffer, and WriteToBlock then sends them
            // as one unit to the outer writer. The order must match readFromSpeed.
            using (MemoryStream memoryStream = new MemoryStream(64))
            using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream, StSystem.Encoding))
            {
                StObject.WriteString(binaryWriter, m_jointName);
                StObject.Write7BitEncodedInt(binaryWriter, m_startTime);
                StObject.Write7BitEncodedInt(binaryWriter, m_times);
                binaryWriter.Write(m_isPositiveDirection);
                binaryWriter.Write(m_isRepeat);
                StObject.WriteToBlock(binaryWriter, writer);
            }
        }

        public virtual void readFromSpeed(BinaryReader reader, GbModel model)
        {
            // The byte count is read first, and exactly that many bytes are taken from the outer
            // reader. The outer stream therefore stays aligned even if the inner fields run short.
            int count = StObject.Read7BitEncodedInt(reader);
            using (MemoryStream memoryStream = new MemoryStream(reader.ReadBytes(count)))
            using (BinaryReader binaryReader = new BinaryReader(memoryStream, StSystem.Encoding))
            {
                // A block that ends early raises EndOfStreamException, which is swallowed. Fields
                // read before the end take their new values, and the rest keep their previous
                // ones.
                try
                {
                    m_jointName = StObject.ReadString(binaryReader);
                    m_startTime = StObject.Read7BitEncodedInt(binaryReader);
                    m_times = StObject.Read7BitEncodedInt(binaryReader);
                    m_isPositiveDirection = binaryReader.ReadBoolean();
                    m_isRepeat = binaryReader.ReadBoolean();
                }
                catch (EndOfStreamException)
                {
                }
            }
        }
    }
}

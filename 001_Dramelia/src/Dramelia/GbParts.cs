/*
 * GbParts is a linked composite of entities that also carries a placement matrix, a size, a source
 * file name and time, and display flags. Its transform overrides move the children through the
 * base class and keep the placement matrix in step. Serialization writes a version number so that
 * older records with fewer trailing fields can still be read. FromObjects builds a part from loose
 * objects in the placement's local frame and flattens any symbols into it. explode hands back
 * copies of the children with inherited visibility applied. Two IBlockClosure visitors at the end
 * collect object IDs and flag objects that use a given ID for rebuild.
 */
using System;
using System.Collections.Generic;
using Dramelia.StPL;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
namespace Dramelia
{
    [DefaultMember("Item")]
    public class GbParts : GbLinkedComposite
    {
        /// <summary>
        /// Placement frame: u and v are kept as unit vectors, w is their cross product, and t is
        /// the translation.
        /// </summary>
        protected Ge3dMatrix m_position;
        protected string m_fileName;
        protected DateTime? m_fileTime;
        protected Ge3dPoint m_size;
        protected Byte m_parametricSize;
        protected bool m_isBillboard;
        protected bool m_enableDoubleFace;
        /// <summary>
        /// Any non-null value makes isProtected true.
        /// </summary>
        protected string m_properties;

        #region Properties
        /// <summary>
        /// copy goes through Clone, while clone is a shallow MemberwiseClone that shares reference
        /// fields such as m_position with the original.
        /// </summary>
        public GbParts copy()
        {
            return (GbParts)Clone();
        }
        public  GbParts clone()
        {
            return (GbParts)MemberwiseClone();
        }
        public Ge3dMatrix position
        {
            get { return m_position; }
            // The setter writes into the existing matrix instead of replacing it. u and v are
            // normalised, w is recomputed as u × v whatever value.w holds, and v is not made
            // orthogonal to u. Example: u (2,0,0) and v (0,3,0) give u (1,0,0), v (0,1,0) and w
            // (0,0,1).
            set
            {
                Ge3dMatrix e;
                Ge3dPoint ge3dPoint;
                Ge3dPoint ge3dPoint2;
                Ge3dPoint u = value.u.unitVector();
                m_position.u = u;
                ge3dPoint2 = value.v.unitVector();
                m_position.v = ge3dPoint2;
                e = m_position;
                ge3dPoint = Ge3dPoint.CrossProduct(ref e.u, ref e.v);
                m_position.w = ge3dPoint;
                m_position.t = value.t;
            }
        }
        public Ge3dPoint size
        {
            get { return m_size; }
            set { m_size = value; }
        }
        public string fileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }
        public DateTime? fileTime
        {
            get { return m_fileTime; }
            set { m_fileTime = value; }
        }
        public Byte parametricSize
        {
            get { return m_parametricSize; }
            set { m_parametricSize = value; }
        }
        public bool isBillboard
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_isBillboard; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_isBillboard = value; }
        }
        public bool enableDoubleFace
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_enableDoubleFace; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { m_enableDoubleFace = value; }
        }
        public string properties
        {
            get { return m_properties; }
            set { m_properties = value; }
        }
        public bool isProtected
        {
            // writeObject stores properties only when it is non-empty, so an empty string reads
            // back as null and the part is no longer protected.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_properties != null; }
        }
        #endregion
        #region Constructors
        public GbParts(string fileName, DateTime? fileTime)
        {
            bool flag = false;
            // flag turns true only after every assignment; if one throws, the finally block calls
            // Dispose(true) before the exception leaves the constructor.
            try
            {
                m_position = new Ge3dMatrix();
                m_fileName = fileName;
                m_fileTime = fileTime;
                m_size = Ge3dPoint.Zero;
                m_parametricSize = 0;
                m_isBillboard = false;
                m_enableDoubleFace = true;
                flag = true;
            }
            finally
            {
                if (!flag) Dispose(true);
            }
        }
        public GbParts(string fileName)
        {
            bool flag = false;
            try
            {
                m_position = new Ge3dMatrix();
                m_fileName = fileName;
                // The file time is the file's last write time when the file exists; otherwise it
                // stays null.
                if (File.Exists(fileName))
                {
                    DateTime dateTime = File.GetLastWriteTime(fileName);
                    DateTime? dateTime2 = dateTime;
                    m_fileTime = dateTime2;
                }
                m_size = Ge3dPoint.Zero;
                m_parametricSize = 0;
                m_isBillboard = false;
                m_enableDoubleFace = true;
                flag = true;
            }
            finally
            {
                if (!flag) Dispose(true);
            }
        }
        public GbParts()
        {
            bool flag = false;
            try
            {
                m_position = new Ge3dMatrix();
                m_fileName = "";
                DateTime? dateTime;
                dateTime = default(DateTime?);
                m_fileTime = dateTime;
                m_size = Ge3dPoint.Zero;
                m_parametricSize = 0;
                m_isBillboard = false;
                m_enableDoubleFace = true;
                flag = true;
            }
            finally
            {
                if (!flag) Dispose(true);
            }
        }
#endregion

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isParts()
        {
            return true;
        }

        #region Overrides
        public override ObjectType objectType
        {
            get { return ObjectType.Parts; }
        }

        /// <summary>
        /// Runs after a copy so that this part owns its own placement matrix instead of sharing
        /// one. The rebuilt DateTime keeps the ticks, but its Kind becomes Unspecified.
        /// </summary>
        public override StObject postCopy()
        {
            base.postCopy();
            if (m_position != null)
            {
                Ge3dMatrix matrix = (Ge3dMatrix)m_position.Clone();
                m_position = matrix;
            }
            DateTime? dataTime;
            if (m_fileTime.HasValue)
            {
                DateTime value = m_fileTime.Value;
                DateTime dateTime2 = new DateTime(value.Ticks);
                dataTime = dateTime2;
                m_fileTime = dataTime;
            }
            return this;
        }

        public override List<GbObject> explode()
        {
            GbObject obj;
            List<GbObject> local = new List<GbObject>();
            GbEntity entity;
            // Bit 0 of m_state set means hidden in 2D and bit 1 set means hidden in 3D, so each
            // flag here is true while its bit is clear.
            bool bottomFlag = (m_state & 1) == 0;
            bool state2 = (m_state >> 1 & 1) == 0;
            foreach (GbEntity item in this)
            {
                entity = item;
                // Only entities with parametricType 0 are copied out; all others are skipped.
                if (entity.parametricType == 0)
                {
                    obj = entity.CreateCopy();
                    applyParentVisibility(entity, ref bottomFlag, ref state2);
                    // Bit 7 in the copy's state clears isHidden on that copy.
                    if ((obj.m_state >> 7 & 1) != 0) obj.isHidden = false;
                    if (!bottomFlag) obj.isVisible2D = false;
                    if (!state2) obj.isVisible3D = false;
                    // Repeat and motion objects are expanded through their own explode, and a null
                    // result adds nothing.
                    if (!obj.isRepeat() && !obj.isRepeated() && !obj.isMotion() && !obj.isMotioned())
                    {
                        local.Add(obj);
                    }
                    else
                    {
                        List<GbObject> owner = obj.explode();
                        if (owner != null)
                        {
                            foreach (GbObject child in owner)
                            {
                                local.Add(child);
                            }
                        }
                    }
                }
            }
            // An empty result is reported as null rather than as an empty list.
            return local.Count == 0 ? null : local;
        }

        public override void doTurn(Ge3dMatrix m)
        {
            // With bit 4 set in parametricFlag the whole turn is skipped, so neither the children
            // nor the placement rotate. Translations are not gated this way.
            if ((parametricFlag & 4) == 0)
            {
                base.doTurn(m);
                m_position.product(m);
            }
        }

        public override void doTurn(Ge2dMatrix m)
        {
            if ((parametricFlag & 4) == 0)
            {
                base.doTurn(m);
                m_position.product(m);
            }
        }

        public override void translateBy(ref Ge3dPoint v)
        {
            base.translateBy(ref v);
            // Only the placement translation moves, so the orientation is unchanged. The 2D
            // overload lifts v to 3D first.
            m_position.t.add(ref v);
        }

        public override void translateBy(ref Ge2dPoint v)
        {
            base.translateBy(ref v);
            Ge3dPoint ge3dPoint = v.as3dPoint();
            m_position.t.add(ref ge3dPoint);
        }

        public override void transformBy(Ge3dMatrix m)
        {
            base.transformBy(m);
            m_position.product(m);
        }

        public override void transformBy(Ge2dMatrix m)
        {
            base.transformBy(m);
            m_position.product(m);
        }
        #endregion

        /// <summary>
        /// The layout after the base record is: version 2, position, size, parametricSize,
        /// billboard, fileName presence flag and string, fileTime presence flag and ToBinary value,
        /// enableDoubleFace, then properties presence flag and string. readObject must read them in
        /// the same order.
        /// </summary>
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            writer.write7BitEncodedInt(2);
            m_position.writeTo(writer.writer);
            m_size.writeTo(writer.writer);
            writer.write(m_parametricSize);
            writer.write(m_isBillboard);
            if (m_fileName == null)
            {
                writer.write(false);
            }
            else
            {
                writer.write(true);
                writer.writeString(m_fileName);
            }
            if (!m_fileTime.HasValue)
            {
                writer.write(false);
            }
            else
            {
                writer.write(true);
                DateTime? dateTime = m_fileTime;
                writer.write(dateTime.Value.ToBinary());
            }
            writer.write(m_enableDoubleFace);
            if (!string.IsNullOrEmpty(m_properties))
            {
                writer.write(true);
                writer.writeString(m_properties);
            }
            else
            {
                writer.write(false);
            }
        }

        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            // Version 0 records end after fileTime, so enableDoubleFace keeps its default of true.
            // Version 1 adds enableDoubleFace, and version 2 or higher adds properties. A field
            // whose presence flag is false keeps its current value.
            int num = reader.read7BitEncodedInt();
            m_position.readFrom(reader.reader);
            m_size.readFrom(reader.reader);
            m_parametricSize = reader.readByte();
            m_isBillboard = reader.readBoolean();
            if (reader.readBoolean())
            {
                m_fileName = reader.readString();
            }
            if (reader.readBoolean())
            {
                // FromBinary restores the DateTime Kind as well as the ticks written by ToBinary.
                DateTime dateTime = DateTime.FromBinary(reader.readInt64());
                DateTime? dateTime2 = dateTime;
                m_fileTime = dateTime2;
            }
            if (num > 0)
            {
                m_enableDoubleFace = reader.readBoolean();
            }
            if (num <= 1) return;
            if (reader.readBoolean())
            {
                m_properties = reader.readString();
            }
        }

        /// <summary>
        /// Each object is cloned and transformed by the transposed placement, moving it into the
        /// part's local frame; the originals are left untouched. The translation is also
        /// transformed by the transposed matrix before it is stored.
        /// </summary>
        public static GbParts FromObjects(List<GbObject> objects, Ge3dMatrix position, Ge3dPoint size, [MarshalAs(UnmanagedType.U1)] bool isBillboard)
        {
            // num is 0 only for an empty list. Debug.Assert checks this only in debug builds.
            Byte num = (Byte)(objects.Count == 0 ? 0 : 1);
            Debug.Assert(num != 0);
            Ge3dMatrix transposedCopy = position.transposedCopy();
            position.t.transformBy(transposedCopy);
            GbParts part = new GbParts();
            part.position = position;

            Ge3dPoint point = size;
            part.m_size = point;
            part.m_isBillboard = isBillboard;
            int num2 = objects.Count;
            int i = 0;
            GbObject switchPredicate;
            GbObject other;
            bool bottomFlag;
            bool state2;
            GbParts hiddenFlag;
            if (i < num2)
            {
                do
                {
                    other = objects[i];
                    switchPredicate = (GbObject)other.Clone();
                    switchPredicate.transformBy(transposedCopy);
                    part.add(switchPredicate);
                    // For a symbol source, the part takes its 2D and 3D visibility from the
                    // symbol's parts; with several symbols, the last one wins.
                    if (!other.isSymbol()) continue;
                    hiddenFlag = ((GbSymbol)switchPredicate).parts();
                    bottomFlag = ((hiddenFlag.m_state & 1) == 0);
                    part.isVisible2D = bottomFlag;
                    state2 = ((hiddenFlag.m_state >> 1 & 1) == 0);
                    part.isVisible3D = state2;
                }
                while (++i < num2);
            }
            // Each pass removes one symbol's repeated children through GbParametric, moves the
            // children of its parts into this part, and removes the symbol. Passes continue until
            // findType finds no GbSymbol.
            switchPredicate = part.findType(typeof(GbSymbol));
            if (switchPredicate != null)
            {
                do
                {
                    new GbParametric((GbSymbol)switchPredicate).deleteRepeated();
                    ((GbSymbol)switchPredicate).parts().moveChildren(part);
                    switchPredicate.remove();
                    switchPredicate = part.findType(typeof(GbSymbol));
                }
                while (switchPredicate != null);
            }
            EntityHider hider = new EntityHider();
            part.do_(hider);
            return part;
        }

        /// <summary>
        /// Walks from the entity's parent up to, but not including, the top object. Any ancestor
        /// with bit 0 set clears visible2D and any with bit 1 set clears visible3D. Flags are only
        /// ever cleared, never set, and nothing happens if the parent is null or is itself the top.
        /// </summary>
        private void applyParentVisibility(GbObject entity, ref bool visible2D, ref bool visible3D)
        {
            GbObject parent = entity.m_parent;
            GbObject owner = entity.top();
            if (parent == null || owner == null || parent == owner)
                return;
            do
            {
                bool state;
                bool state2 = (parent.m_state & 1) == 0;
                if (!state2)
                    visible2D = false;
                state = (parent.m_state >> 1 & 1) == 0;
                if (!state)
                    visible3D = false;
                parent = parent.m_parent;
            }
            while (parent != null && parent != owner);
        }
    }
}

/// <summary>
/// Appends the m_objectID of every visited object in visit order. The capacity of 1000 only
/// preallocates the list.
/// </summary>
class ObjectIdCollector : IBlockClosure
{

    public List<Dramelia.GbObjectID> ids;
    public ObjectIdCollector()
    {
        ids = new List<Dramelia.GbObjectID>(1000);
    }
    #region IBlockClosure Members

    public virtual object value(object o)
    {
        ids.Add(((Dramelia.GbObject)o).m_objectID);
        return null;
    }

    #endregion
}

/// <summary>
/// Sets rebuild on each visited object whose isUsed reports the target ID. Other objects are left
/// as they are.
/// </summary>
class UsedObjectMarker : IBlockClosure
{

    public Dramelia.GbObjectID targetId;
    public UsedObjectMarker(Dramelia.GbObjectID id)
    {
        targetId = id;
    }
    #region IBlockClosure Members

    public virtual object value(object o)
    {
        if (((Dramelia.GbObject)o).isUsed(targetId))
        {
            ((Dramelia.GbObject)o).rebuild = true;
        }
        return null;
    }

    #endregion
}

/*
 * Defines the abstract base for drawing entities that hold an ordered set of child objects.
 * Subclasses own the child storage and supply enumeration, reverse enumeration, ToArray, insert
 * and remove. Most overrides here act on the composite itself through the GbEntity base first and
 * then pass the same call to each child, so transforms, visibility and draw-order collection walk
 * the whole subtree. Lookups such as named materials, usage checks and parametric updates stop at
 * the first hit or failure. Serialization writes the entity data, a revision number, the child
 * count, each child and then the expanded flag, and reading follows the same order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
    public abstract class GbComposite : GbEntity, IEnumerable<GbObject>
    {
        protected bool m_isRemoveList = false;

        /// <summary>
        /// Backing field for isExpanded; it is written by writeObject and writeToSpeed and restored
        /// by readObject and readFromSpeed.
        /// </summary>
        protected bool m_isExpanded;
        public virtual bool isExpanded
        {
            get
            {
                return m_isExpanded;
            }
            set
            {
                m_isExpanded = value;
            }
        }

        public abstract bool hasChild();

        /// <summary>
        /// If setup throws, the base entity is disposed with Dispose(true) before the exception is
        /// rethrown.
        /// </summary>
        public GbComposite()
        {
            try
            {
                m_isExpanded = false;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        public override bool isComposite()
        {
            return true;
        }

        public abstract int childCount
        {
            get;
        }

        /// <summary>
        /// The default getter returns int.MinValue and the setter discards the value; subclasses
        /// that have an ID override both.
        /// </summary>
        public virtual int numericID
        {
            get
            {
                return int.MinValue;
            }
            set
            { }
        }

        /// <summary>
        /// The default getter returns 0 and the setter ignores the value; readObject sets it to the
        /// stored child count before adding children, so overriding subclasses can pre-size their
        /// storage.
        /// </summary>
        public virtual int Capacity
        {
            get
            {
                return 0;
            }
            set
            { }
        }

        public abstract int listCount
        {
            get;
        }

        public abstract int indexOf(GbObject o);

        internal abstract bool remove(GbObject o);

        public abstract void insert(int index, GbObject p);

        public abstract void insert(GbObject o, GbObject p);

        public abstract void insert(GbObject p);

        public abstract void removeAll();

        public abstract GbObject first();

        public abstract GbObject last();

        public abstract GbObject this[int index]
        {
            get;
        }

        /// <summary>
        /// CreateCopy goes through Clone, while clone below uses MemberwiseClone, a shallow copy
        /// whose reference-type fields, including any child list a subclass holds, are shared with
        /// this instance.
        /// </summary>
        public GbComposite CreateCopy()
        {
            return (GbComposite)this.Clone();
        }

        public GbComposite clone()
        {
            return (GbComposite)this.MemberwiseClone();
        }

        /// <summary>
        /// Iterates over a ToArray snapshot rather than the live enumerator, so unlinking each
        /// child while it is moved cannot disturb the loop; children keep their order in o.
        /// </summary>
        public void moveChildren(GbComposite o)
        {
            {
                List<GbObject> a = this.ToArray();
                for (int i = 0; i < a.Count; i++)
                {
                    a[i].unlink();
                    o.add(a[i]);
                }
            }
        }

        /// <summary>
        /// Each child is cloned and the clone is added to o; this composite keeps its own children
        /// unchanged.
        /// </summary>
        public void copyChildren(GbComposite o)
        {
            {
                List<GbObject> a = this.ToArray();
                for (int i = 0; i < a.Count; i++)
                {
                    GbObject k = (GbObject)a[i].Clone();
                    o.add(k);
                }
            }
        }

        /// <summary>
        /// If the name matched on this composite, the material is applied here and the named
        /// material is cleared from every child; each child is cast to GbEntity, so a non-entity
        /// child makes the cast throw. Otherwise the call recurses, and writing the call before ||
        /// makes every child run even after one has already returned true.
        /// </summary>
        public override bool applyNamedMaterial(string name, GbMaterial material)
        {
            bool isApply = base.applyNamedMaterial(name, material);
            if (isApply)
            {
                foreach (GbObject o in this)
                {
                    GbEntity e = (GbEntity)o;
                    Module1.ClearMaterialByName(name, e);
                }
            }
            else
            {
                foreach (GbObject o in this)
                {
                    isApply = o.applyNamedMaterial(name, material) || isApply;
                }
            }
            return isApply;
        }

        /// <summary>
        /// Depth-first search: this composite's own material is checked first, then each child in
        /// enumeration order, and the first non-null result is returned.
        /// </summary>
        public override GbMaterial getNamedMaterial(string name)
        {
            GbMaterial namedMaterial;
            namedMaterial = base.getNamedMaterial(name);
            if (null != namedMaterial)
            {
                return namedMaterial;
            }

            foreach (GbObject o in this)
            {
                namedMaterial = o.getNamedMaterial(name);
                if (null != namedMaterial)
                {
                    return namedMaterial;
                }
            }
            return null;
        }

        /// <summary>
        /// After setting its own material, the setter resets each child entity's material to null;
        /// GbImage children and children that are not GbEntity are left untouched.
        /// </summary>
        public override GbMaterial material
        {
            set
            {
                base.material = value;
                foreach (GbObject o in this)
                {
                    GbEntity e = o as GbEntity;
                    if (null != e)
                    {
                        if (o is GbImage) continue;
                        e.material = null;
                    }
                }
            }
        }

        public override GbTexture texture
        {
            set
            {
                // Layers, parts, symbols, repeats and motions do not take the texture themselves,
                // but their children's materials are still reset below.
                if (!isLayer() && !isParts() && !isSymbol() && !isRepeat() && !isRepeated() && !isMotion() && !isMotioned())
                {
                    base.texture = value;
                }
                foreach (GbObject o in this)
                {
                    GbEntity e = o as GbEntity;
                    if (null != e)
                    {
                        if (o is GbImage) continue;
                        e.material = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stops at the first child that returns false, so children after it are not updated.
        /// </summary>
        public override bool parametric(GbParametricParam param)
        {
            if (!base.parametric(param))
            {
                return false;
            }
            foreach (GbObject o in this)
            {
                if (!o.parametric(param))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The composite is added before its children, giving a pre-order sequence in sortedList.
        /// </summary>
        public override void addSortedDrawOrder(List<GbObject> objects, List<GbObject> sortedList)
        {
            base.addSortedDrawOrder(objects, sortedList);
            foreach (GbObject o in this)
            {
                o.addSortedDrawOrder(objects, sortedList);
            }
        }

        public override void addSortedDrawOrder(GbSelection selection, List<GbObject> sortedList)
        {
            base.addSortedDrawOrder(selection, sortedList);
            foreach (GbObject o in this)
            {
                o.addSortedDrawOrder(selection, sortedList);
            }
        }

        /// <summary>
        /// Empty hook for subclasses; nothing here calls it.
        /// </summary>
        public virtual void addRebuildInfo(GbObject o)
        {
        }

        /// <summary>
        /// Children are tried last-first. A child is skipped when it is invisible, when OSMODE bit
        /// 2 is set and the child is selected, or when bit 4 is set and its draw status ranks above
        /// Visible. The search stops on view.oSnapBreak or after a hit that sets an end, mid,
        /// intersection, center or quadrant code; any other code lets later children overwrite
        /// snapPoint.
        /// </summary>
        public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            foreach (GbObject o in this.GetReverseOrder())
            {
                if (view.oSnapBreak)
                {
                    break;
                }
                DrawStatus drawStatus = o.testShowing(view.projection);
                if (drawStatus == DrawStatus.Invisible) continue;

                if ((GbSystemVariable.GetInt32(SystemVariableInt.OSMODE) & 2) != 0)
                {
                    if (view.model.selection.isSelected(o))
                    {
                        continue;
                    }
                }
                if (((GbSystemVariable.GetInt32(SystemVariableInt.OSMODE) & 4) != 0))
                {
                    if ((int)drawStatus > (int)DrawStatus.Visible)
                    {
                        continue;
                    }
                }

                if (o.oSnap(view, point, ref snapPoint))
                {
                    OSnap code = view.oSnapCode;
                    if (code == OSnap.EndPoint || code == OSnap.MidPoint || code == OSnap.Intersection || code == OSnap.Center || code == OSnap.Quadrant)
                    {
                        break;
                    }
                }
            }
            // The result depends on view.oSnapCode rather than on the children's return values, so
            // a code set before this call also gives true.
            return (OSnap.Null != view.oSnapCode) ? true : false;
        }

        public override bool isUsed(GbObjectID objectID)
        {
            if (base.isUsed(objectID))
            {
                return true;
            }
            foreach (GbObject o in this)
            {
                if (o.isUsed(objectID))
                {
                    return true;
                }
            }
            return false;
        }

        public override void changeReferenceID(Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            base.changeReferenceID(changeMap);
            foreach (GbObject o in this)
            {
                o.changeReferenceID(changeMap);
            }
        }

        /// <summary>
        /// With the NoTurn flag set, neither this composite nor its children are turned. Otherwise
        /// the composite is transformed directly and each child receives doTurn, so each child's
        /// own NoTurn flag is honoured.
        /// </summary>
        public override void doTurn(Ge3dMatrix m)
        {
            if ((this.parametricFlag & (byte)ParametricFlag.NoTurn) != 0)
            {
                return;
            }
            base.transformBy(m);
            foreach (GbObject o in this)
            {
                o.doTurn(m);
            }
        }

        public override void doTurn(Ge2dMatrix m)
        {
            if ((this.parametricFlag & (byte)ParametricFlag.NoTurn) != 0)
            {
                return;
            }
            base.transformBy(m);
            foreach (GbObject o in this)
            {
                o.doTurn(m);
            }
        }

        public override void translateBy(ref Ge3dPoint v)
        {
            base.translateBy(ref v);
            foreach (GbObject o in this)
            {
                o.translateBy(ref v);
            }
        }

        public override void translateBy(ref Ge2dPoint v)
        {
            base.translateBy(ref v);
            foreach (GbObject o in this)
            {
                o.translateBy(ref v);
            }
        }

        public override void transformBy(Ge3dMatrix m)
        {
            base.transformBy(m);
            foreach (GbObject o in this)
            {
                o.transformBy(m);
            }
        }

        public override void transformBy(Ge2dMatrix m)
        {
            base.transformBy(m);
            foreach (GbObject o in this)
            {
                o.transformBy(m);
            }
        }

        /// <summary>
        /// The composite applies a rotation matrix to itself, while each child receives the angle
        /// and applies its own rotateBy.
        /// </summary>
        public override void rotateBy(double angle)
        {
            base.transformBy(Ge3dMatrix.Rotate(angle));
            foreach (GbObject o in this)
            {
                o.rotateBy(angle);
            }
        }

        public override void scaleBy(Ge3dMatrix m)
        {
            base.transformBy(m);
            foreach (GbObject o in this)
            {
                o.scaleBy(m);
            }
        }

        /// <summary>
        /// The scale vector becomes a matrix for the composite itself; children receive the vector
        /// unchanged.
        /// </summary>
        public override void scaleBy(ref Ge3dPoint p)
        {
            base.transformBy(Ge3dMatrix.Scale(ref p));
            foreach (GbObject o in this)
            {
                o.scaleBy(ref p);
            }
        }

        public override void scaleBy(ref Ge2dPoint p)
        {
            base.transformBy(Ge2dMatrix.Scale(ref p));
            foreach (GbObject o in this)
            {
                o.scaleBy(ref p);
            }
        }

        public override void mirrorBy(Ge3dMatrix m)
        {
            base.transformBy(m);
            foreach (GbObject o in this)
            {
                o.mirrorBy(m);
            }
        }

        /// <summary>
        /// When the composite is shown, each child's status is recomputed from the projection. When
        /// it is Invisible, Invisible is passed down unchanged, so the whole subtree is hidden. The
        /// edge and shape methods below follow the same pattern.
        /// </summary>
        public override void setVisibleSGMesh(GlRenderingContext rc, DrawStatus drawStatus)
        {
            base.setVisibleSGMesh(rc, drawStatus);
            if (drawStatus != DrawStatus.Invisible)
            {
                foreach (GbObject o in this)
                {
                    drawStatus = o.testShowing(rc.projection);
                    o.setVisibleSGMesh(rc, drawStatus);
                }
            }
            else
            {
                foreach (GbObject o in this)
                {
                    o.setVisibleSGMesh(rc, drawStatus);
                }
            }
        }

        public override void setVisibleSGEdge(GlRenderingContext rc, DrawStatus drawStatus)
        {
            base.setVisibleSGEdge(rc, drawStatus);
            if (drawStatus != DrawStatus.Invisible)
            {
                foreach (GbObject o in this)
                {
                    drawStatus = o.testShowing(rc.projection);
                    o.setVisibleSGEdge(rc, drawStatus);
                }
            }
            else
            {
                foreach (GbObject o in this)
                {
                    o.setVisibleSGEdge(rc, drawStatus);
                }
            }
        }

        public override void setVisibleSGShape(GlRenderingContext rc, DrawStatus drawStatus)
        {
            base.setVisibleSGShape(rc, drawStatus);
            if (drawStatus != DrawStatus.Invisible)
            {
                foreach (GbObject o in this)
                {
                    drawStatus = o.testShowing(rc.projection);
                    o.setVisibleSGShape(rc, drawStatus);
                }
            }
            else
            {
                foreach (GbObject o in this)
                {
                    o.setVisibleSGShape(rc, drawStatus);
                }
            }
        }

        /// <summary>
        /// Stream layout: base data, revision 1, child count, each child, and the expanded flag.
        /// The count comes from childCount while the children come from the enumerator, so the two
        /// must agree for readObject to stay aligned.
        /// </summary>
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            writer.write7BitEncodedInt(1);
            int childCount = this.childCount;
            writer.write7BitEncodedInt(childCount);
            foreach (GbObject p in this)
            {
                writer.write(p, true);
            }
            writer.write(m_isExpanded);
        }

        /// <summary>
        /// Revision 0 streams carry no expanded flag, so the field keeps its constructed value of
        /// false. A child read as null or as a non-GbObject is skipped but still uses up one from
        /// the count; for example, a count of 3 with one null entry adds 2 children.
        /// </summary>
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            int revision = reader.read7BitEncodedInt();
            int remaining = reader.read7BitEncodedInt();
            Capacity = remaining;
            if (0 < remaining)
            {
                do
                {
                    GbObject o = reader.read() as GbObject;
                    if (null != o)
                    {
                        add(o);
                    }
                    remaining--;
                }
                while (0 < remaining);
            }
            if (0 < revision)
            {
                m_isExpanded = reader.readBoolean();
            }
        }

        /// <summary>
        /// Returns false only when the base block fails; the children's return values are ignored.
        /// </summary>
        public override bool writeSpeedBlock(BinaryWriter writer)
        {
            if (!base.writeSpeedBlock(writer))
            {
                return false;
            }
            foreach (GbObject p in this)
            {
                p.writeSpeedBlock(writer);
            }
            return true;
        }

        /// <summary>
        /// The expanded flag is written into its own in-memory block, which StObject.WriteToBlock
        /// copies into writer, so readFromSpeed can read a fixed-size block.
        /// </summary>
        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);
            using (MemoryStream stream = new MemoryStream(8))
            using (BinaryWriter w = new BinaryWriter(stream, StSystem.Encoding))
            {
                w.Write(m_isExpanded);
                StObject.WriteToBlock(w, writer);
            }
        }

        /// <summary>
        /// Reads the whole length-prefixed block even when it holds no flag, so the outer reader
        /// always ends up just past it; an empty block raises EndOfStreamException, which is
        /// swallowed and leaves m_isExpanded unchanged.
        /// </summary>
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);
            {
                int blockSize = StObject.Read7BitEncodedInt(reader);
                using (MemoryStream stream = new MemoryStream(reader.ReadBytes(blockSize)))
                using (BinaryReader r = new BinaryReader(stream, StSystem.Encoding))
                {
                    try
                    {
                        m_isExpanded = r.ReadBoolean();
                    }
                    catch (EndOfStreamException)
                    { }
                }
            }
        }

        #region IEnumerable メンバ

        /// <summary>
        /// The non-generic enumerator is routed through this protected virtual method, so
        /// subclasses can override it; by default it returns the generic enumerator.
        /// </summary>
        protected virtual IEnumerator IEnumerable_GetEnumerator()
        {
            return GetEnumerator();
        }

        #region IEnumerable メンバ

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.IEnumerable_GetEnumerator();
        }

        #endregion

        public abstract IEnumerator<GbObject> GetEnumerator();

        /// <summary>
        /// oSnap uses this to test the children last-first.
        /// </summary>
        public abstract IEnumerable<GbObject> GetReverseOrder();

        /// <summary>
        /// Returns a List snapshot, which moveChildren and copyChildren iterate while the container
        /// changes.
        /// </summary>
        public abstract List<GbObject> ToArray();

        #endregion
    }
}

/*
 * Keeps a reference to a block: one cloned copy of the block is held as the first child, alongside
 * the reference's own placement matrix and the ID of the source block. Geometric edits go to the
 * base composite and are also folded into the placement. Every bounding-box, display and render
 * call first asks needUpdate and runs updateBlock, so a rebuild flag set here or on any nested
 * reference refreshes the copy before use. The source block is kept informed through setReference
 * and removeReference as the model or block ID changes, and both persistence formats store the
 * placement and the block link rather than the child copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Dramelia.StPL;
namespace Dramelia
{
    [DefaultMember("Item")]
    public partial class GbBlockRef : GbLinkedComposite
    {
        /// <summary>
        /// Static and shared by every instance: when true, postCopy keeps the children copied by
        /// the base; when false, the copy's children are dropped and regenerated through
        /// updateBlock.
        /// </summary>
        public static bool IsStopBlockCopy = false;

        /// <summary>
        /// ID of the source block; obj resolves it to the block object. Null for a reference built
        /// without a block.
        /// </summary>
        protected GbObjectID m_blockID;
        /// <summary>
        /// Placement of the reference; its translation part t is the single grip point.
        /// </summary>
        protected Ge3dMatrix m_position;

        #region Constructor
        /// <summary>
        /// If any step throws, excep stays false and the finally block disposes the partly built
        /// reference before the exception propagates.
        /// </summary>
        public GbBlockRef(GbBlock block)
        {
            bool excep = false;
            try
            {
                if (block != null)
                {
                    m_blockID = block.m_objectID;
                    m_position = (Ge3dMatrix)block.position.Clone();
                    // The clone, not the caller's block, becomes the only child, and the caller's
                    // block records this reference.
                    var blk = (GbBlock)block.Clone();
                    add(blk);	// reference the original real copy
                    block.setReference(this);
                    excep = true;
                }
                else
                {
                    // Without a block there is no source and no child; the placement is the
                    // identity.
                    m_blockID = null;
                    m_position = Ge3dMatrix.Unity;
                    excep = true;
                }
            }
            finally {
                if (!excep)
                    Dispose(true);
            }
        }

        public GbBlockRef()
        {
            bool excep = false;
            try
            {
                m_blockID = null;
                m_position = Ge3dMatrix.Unity;
                excep = true;
            }
            finally {
                if (!excep)
                    Dispose(true);
            }
        }
        #endregion

        // Property
        public override GbModel model
        {
            // After the base setter, attaching to a model (non-null value) registers this
            // reference with the source block and returns; detaching (null) unregisters it.
            set
            {
                base.model = value;
                if (this.m_blockID != null)
                {
                    GbBlock gbBlock = this.m_blockID.obj as GbBlock;
                    if (gbBlock != null)
                    {
                        if (value != null)
                        {
                            gbBlock.setReference(this);
                            return;
                        }
                        gbBlock.removeReference(this);
                    }
                }
            }
        }

        public override GbTexture texture
        {
            // Sets the texture on the base, then clears the material of each child entity except
            // images.
            set
            {
                base.texture = value;
                foreach (GbObject child in this)
                {
                    GbEntity entity = child as GbEntity;
                    if (entity != null && !(child is GbImage))
                    {
                        entity.material = null;
                    }
                }
            }
        }

        public GbObjectID blockID
        {
            get
            {
                return this.m_blockID;
            }
            // Unregisters from the old block first, stores the new ID, marks rebuild so the next
            // display or bounding-box call runs updateBlock, then registers with the new block.
            // value.obj is read, so the value is expected to be non-null.
            set
            {
                if (this.m_blockID != null)
                {
                    GbBlock oldBlock = this.m_blockID.obj as GbBlock;
                    if (oldBlock != null)
                    {
                        oldBlock.removeReference(this);
                    }
                }
                this.m_blockID = value;
                this.rebuild = true;
                GbBlock newBlock = value.obj as GbBlock;
                if (newBlock != null)
                {
                    newBlock.setReference(this);
                }
            }
        }

        public Ge3dMatrix position
        {
            get
            {
                return this.m_position;
            }
            // The setter stores a clone, so later edits to the caller's matrix do not move this
            // reference; the getter hands out the stored matrix itself.
            set
            {
                this.m_position = (Ge3dMatrix)value.Clone();
            }
        }

        public GbBlockRef copy()
        {
            return (GbBlockRef)this.Clone();
        }

        /// <summary>
        /// MemberwiseClone is shallow: the result shares m_position, m_blockID and m_list with this
        /// object.
        /// </summary>
        public GbBlockRef clone()
        {
            return (GbBlockRef)this.MemberwiseClone();
        }

        public override bool isBlockRef()
        {
            return true;
        }

        /// <summary>
        /// In the rebuild branch m_list is nulled before base.postCopy so the base has no children
        /// to copy, then replaced by an empty list. Both branches clone the placement so the copy
        /// does not share the original's matrix; the rebuild branch then calls updateBlock at once
        /// to fill the new list.
        /// </summary>
        public override Dramelia.StPL.StObject postCopy()
        {
            Dramelia.StPL.StObject result;
            if (IsStopBlockCopy)
            {
                base.postCopy();
                if ((this).position != null)
                {
                    this.m_position = (Ge3dMatrix)this.m_position.Clone();
                }
                result = this;
            }
            else
            {
                this.m_list = null;
                base.postCopy();
                this.m_list = new LinkedList<GbObject>();
                if (this.m_position != null)
                {
                    this.m_position = (Ge3dMatrix)this.m_position.Clone();
                }
                this.rebuild = true;
                this.updateBlock();
                result = this;
            }
            return result;
        }
        public override ObjectType objectType
        {

            get
            {
                return ObjectType.BlockRef;
            }
        }

        /// <summary>
        /// Returns the first child as a block, or null when there are no children or the first
        /// child is not a GbBlock.
        /// </summary>
        public GbBlock block()
        {
            GbBlock result;
            if (this.childCount < 1)
            {
                result = null;
            }
            else
            {
                result = (base[0] as GbBlock);
            }
            return result;
        }

        /// <summary>
        /// Besides the base check, the reference counts as using the ID of its source block.
        /// </summary>
        public override bool isUsed(GbObjectID o)
        {

            return base.isUsed(o) || o == this.m_blockID;
        }

        /// <summary>
        /// After remapping children, the source block ID is swapped when it appears as a key; IDs
        /// absent from the map stay unchanged. Block registration is not touched here.
        /// </summary>
        public override void changeReferenceID(Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            base.changeReferenceID(changeMap);
            if (this.m_blockID != null && changeMap.ContainsKey(this.m_blockID))
            {
                this.m_blockID = changeMap[this.m_blockID];
            }
        }

        /// <summary>
        /// Delegates to the held block's explode; yields null when there is no child block or the
        /// block returns null.
        /// </summary>
        public override List<GbObject> explode()
        {
            GbBlock gbBlock = this.block();
            List<GbObject> result;
            if (gbBlock == null)
            {
                result = null;
            }
            else
            {
                List<GbObject> list = gbBlock.explode();
                if (list == null)
                {
                    result = null;
                }
                else
                {
                    result = list;
                }
            }
            return result;
        }

        /// <summary>
        /// Moves the children and shifts the placement origin by the same vector, keeping the grip
        /// point in step with the geometry.
        /// </summary>
        public override void translateBy(ref Ge3dPoint v)
        {
            base.translateBy(ref v);
            this.m_position.t.translateBy(ref v);
        }

        public override void translateBy(ref Ge2dPoint v)
        {
            base.translateBy(ref v);
            this.m_position.t.translateBy(ref v);
        }

        /// <summary>
        /// Children are transformed by the base and the same matrix is folded into the placement
        /// with product; the 2D and scale/mirror overloads below follow the same pattern.
        /// </summary>
        public override void transformBy(Ge3dMatrix m)
        {

            base.transformBy(m);
            this.m_position.product(m);
        }

        public override void transformBy(Ge2dMatrix m)
        {

            base.transformBy(m);
            this.m_position.product(m);
        }

        public override void doTurn(Ge3dMatrix m)
        {
            // The base turn always runs; only the placement depends on the NoTurn bit.
            base.doTurn(m);
            if ((parametricFlag & (byte)ParametricFlag.NoTurn) == 0) // locked: children and placement stay
                this.m_position.product(m);
        }

        public override void doTurn(Ge2dMatrix m)
        {

            base.doTurn(m);
            if ((parametricFlag & (byte)ParametricFlag.NoTurn) == 0)
                this.m_position.product(m);
        }

        public override void scaleBy(Ge3dMatrix m)
        {

            base.scaleBy(m);
            this.m_position.product(m);
        }

        public override void mirrorBy(Ge3dMatrix m)
        {

            base.mirrorBy(m);
            this.m_position.product(m);
        }

        /// <summary>
        /// Refreshes the held copy before measuring, so the box reflects the current block
        /// contents. The display and render methods below use the same check-then-update step.
        /// </summary>
        public override void boundingBox(Ge3dBox box, GbProjection projection)
        {
            
            if (this.needUpdate())
            {
                this.updateBlock();
            }
            base.boundingBox(box, projection);
        }

        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {

            if (this.needUpdate())
            {
                this.updateBlock();
            }
            base.displayOn(gc, buffer);
        }

        public override void displayText(GbGraphicsContext gc, GbGraphicsWork buffer)
        {

            if (this.needUpdate())
            {
                this.updateBlock();
            }
            base.displayText(gc, buffer);
        }

        public override void renderOn(GlRenderingContext rc, GbGraphicsWork buffer)
        {

            if (this.needUpdate())
            {
                this.updateBlock();
            }
            base.renderOn(rc, buffer);
        }

        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, bool enableBreak)
        {

            if (this.needUpdate())
            {
                this.updateBlock();
            }
            base.renderEdge(rc, buffer, pen, enableBreak);
        }

        public override void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, bool enableBreak)
        {

            if (this.needUpdate())
            {
                this.updateBlock();
            }
            base.renderEdge(rc, buffer, enableBreak);
        }

        public override void renderText(GlRenderingContext rc, GbGraphicsWork buffer)
        {

            if (this.needUpdate())
            {
                this.updateBlock();
            }
            base.renderText(rc, buffer);
        }

        /// <summary>
        /// Walks up the parents and reports nesting when an ancestor is a reference, or is a block
        /// whose own parent is not a reference. For R1 holding block B holding R2, R2 sees B
        /// (parent R1 is a reference, so B does not count) and then R1, returning true. A block
        /// ancestor is expected to have a parent.
        /// </summary>
        public bool isNestBlockRef()
        {
            GbComposite gbComposite = this.m_parent;
            while (gbComposite != null)
            {
                if (gbComposite.isBlockRef() || (gbComposite.isBlock() && !(gbComposite.m_parent).isBlockRef()))
                {
                    return true;
                }
                gbComposite = gbComposite.m_parent;
            }
            return false;
        }

        /// <summary>
        /// Depth-first search that stops at the first hit. A nested reference answers through its
        /// own needUpdate, which may set its rebuild flag; other composites are searched child by
        /// child; plain objects never need an update.
        /// </summary>
        private bool childNeedsUpdate(GbObject o)
        {
            bool result;
            if (o.isBlockRef())
            {
                result = ((GbBlockRef)o).needUpdate();
            }
            else
            {
                if (o.isComposite())
                {
                    foreach (GbObject current in (GbComposite)o)
                    {
                        if (this.childNeedsUpdate(current))
                        {
                            result = true;
                            return result;
                        }
                    }
                }
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Querying has a side effect: when any descendant needs an update, this reference's
        /// rebuild flag is set, which also reaches path-replicator and repeat ancestors through the
        /// setter, and later calls return at the first check.
        /// </summary>
        public bool needUpdate()
        {
            if (this.rebuild)
            {
                return true;
            }
            using (IEnumerator<GbObject> enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    GbObject current = enumerator.Current;
                    if (this.childNeedsUpdate(current))
                    {
                        this.rebuild = true;
                        bool result = true;
                        return result;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the flag here, then climbs the parent chain and copies the value to each path
        /// replicator or repeat met on the way. The loop ends when the next parent is null, so the
        /// root is not tested.
        /// </summary>
        public override bool rebuild
        {
            set
            {
                base.rebuild = (value);
                GbObject gbObject = this;
                if (this.m_parent != null)
                {
                    GbComposite rm = this.m_parent;
                    do
                    {
                        if (gbObject.isPathReplicator() || gbObject.isRepeat())
                        {
                            gbObject.rebuild = (value);
                        }
                        gbObject = rm;
                        rm = gbObject.m_parent;
                    }
                    while (rm != null);
                }
            }
        }

        /// <summary>
        /// The only grip is the placement origin, mapped first by the skin matrix at index 0 and
        /// then by the joint matrix when each exists.
        /// </summary>
        public override Ge3dPoint[] getGripPoints()
        {
            Ge3dPoint[] array = new Ge3dPoint[1];
            array[0] = this.m_position.t;
            Ge3dMatrix skinMatrix = this.getSkinMatrix(0);
            if (skinMatrix != null)
            {
                for (int i = 0; i < array.Length; i++)
                {

                    skinMatrix.applyToPoint(ref array[i]);
                }
            }
            Ge3dMatrix jointMatrix = this.getJointMatrix(null);
            if (jointMatrix != null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    jointMatrix.applyToPoint(ref array[i]);
                }
            }
            return array;
        }

        /// <summary>
        /// Undoes getGripPoints in reverse order, joint then skin, applying each matrix's transpose
        /// to the caller's array in place. Only points[0] is used and indexes are ignored. With
        /// origin (10,0,0) and a new point (12,3,0), v is (2,3,0): the origin becomes (12,3,0) and
        /// the child block moves by (2,3,0).
        /// </summary>
        public override void setGripPoints(Ge3dPoint[] points, int[] indexes)
        {
            Ge3dMatrix jointMatrix = this.getJointMatrix(null);
            if (jointMatrix != null)
            {
                jointMatrix.transpose();
                for (int i = 0; i < points.Length; i++)
                {
                    jointMatrix.applyToPoint(ref points[i]);
                }
            }
            Ge3dMatrix skinMatrix = this.getSkinMatrix(0);
            if (skinMatrix != null)
            {
                skinMatrix.transpose();
                for (int i = 0; i < points.Length; i++)
                {

                    skinMatrix.applyToPoint(ref points[i]);
                }
            }
            Ge3dPoint v = points[0] - this.m_position.t;
            this.m_position.t = points[0];
            this.block().translateBy(ref v);
        }

        /// <summary>
        /// An empty list is swapped in so the base writer sees no children, then the real list is
        /// restored. The marker 1 that follows tells readObject that no rebuild boolean comes after
        /// the placement. The source block is written as an object, so m_blockID must be set.
        /// </summary>
        public override void writeObject(ObjectWriter writer)
        {
            LinkedList<GbObject> list = this.m_list;
            this.m_list = new LinkedList<GbObject>();
            base.writeObject(writer);
            this.m_list = list;
            writer.write7BitEncodedInt(1);
            this.m_position.writeTo(writer.writer);
            writer.write((IArchivable)this.m_blockID.obj, true);
        }

        public override void readObject(ObjectReader reader)
        {

            if (((GbModel)reader.model).readingVersion < 6)
            {
                base.readObject(reader);
            }
            else
            {
                base.readObject(reader);
            }
            // A marker below 1 is followed by a boolean that decides whether to mark rebuild and
            // register with the block; from marker 1 on both always happen when a block ID is
            // read.
            int num = reader.read7BitEncodedInt();
            this.m_position = new Ge3dMatrix();
            this.m_position.readFrom(reader.reader);
            bool flag = true;
            if (num < 1)
            {
                flag = reader.readBoolean();
            }
            // The stored block object is read back and only its ID is kept.
            this.m_blockID = ((GbObject)reader.read()).m_objectID;
            if (this.m_blockID != null && flag)
            {
                this.rebuild = true;
                if (this.m_blockID.obj.isBlock())
                {
                    ((GbBlock)this.m_blockID.obj).setReference(this);
                }
            }
        }

        /// <summary>
        /// Reports true regardless of what the base call returns.
        /// </summary>
        public override bool writeSpeedBlock(BinaryWriter writer)
        {
            base.writeSpeedBlock(writer);
            return true;
        }

        /// <summary>
        /// The placement, a presence flag and the block number go into a separate buffer, which
        /// WriteToBlock copies to the outer writer; readFromSpeed reads a 7-bit length and then
        /// exactly that many bytes.
        /// </summary>
        public override void writeToSpeed(BinaryWriter writer)
        {
            BinaryWriter binaryWriter = null;

            base.writeToSpeed(writer);
            MemoryStream memoryStream = null;
            try
            {
                memoryStream = new MemoryStream(96);
                binaryWriter = new BinaryWriter(memoryStream, StSystem.Encoding);
                this.m_position.writeToSpeed(binaryWriter);
                if (this.m_blockID != null)
                {
                    binaryWriter.Write(true);
                    int number = this.m_blockID.m_number;
                    StObject.Write7BitEncodedInt(binaryWriter, number);
                }
                else
                {
                    binaryWriter.Write(false);
                }
                StObject.WriteToBlock(binaryWriter, writer);
            }
            finally
            {
                if (binaryWriter != null)
                {
                    (binaryWriter as IDisposable).Dispose();
                }
                if (memoryStream != null)
                {
                    (memoryStream as IDisposable).Dispose();
                }
            }
        }

        /// <summary>
        /// Reading the length first and taking exactly that many bytes keeps the outer reader
        /// aligned even if the inner block is short. A short block ends in EndOfStreamException,
        /// which is swallowed and leaves whatever fields were read so far. The block ID is
        /// recreated from its number and rebuild is marked, but no setReference call is made here.
        /// </summary>
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            Stream stream = null;
            base.readFromSpeed(reader, model);
            BinaryReader reader2 = null;
            try
            {
                int count = StObject.Read7BitEncodedInt(reader);
                stream = new MemoryStream(reader.ReadBytes(count));
                reader2 = new BinaryReader(stream, StSystem.Encoding);

                try
                {
                    this.m_position = new Ge3dMatrix();
                    this.m_position.readFromSpeed(reader2, model);
                    if (reader2.ReadBoolean())
                    {
                        int number = StObject.Read7BitEncodedInt(reader2);
                        this.m_blockID = model.newObjectID(number);
                        this.rebuild = true;
                    }
                    return;
                }
                catch (EndOfStreamException)
                {
                    return;
                }
            }
            finally
            {
                if (reader2 != null)
                {
                    (reader2 as IDisposable).Dispose();
                }
                if (stream != null)
                {
                    (stream as IDisposable).Dispose();
                }
            }
        }
    }
}

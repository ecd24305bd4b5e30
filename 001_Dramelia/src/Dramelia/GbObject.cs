/*
 * Serves as the base of every object in a model tree. It holds an identity (an ID whose back link
 * points here), a name, visibility bits in m_state, a class reference by ID, string-keyed tags,
 * skins and a native rendering cache. Navigation climbs m_parent and steps siblings through either
 * a linked-list node or the parent's index, while closure walks visit a snapshot of children depth
 * first. Most geometry and appearance hooks end in deleteRenderingCache, so an override that skips
 * the base call keeps the old cache. Two persistence formats, archive and speed block, write the
 * same fields in the order their readers consume them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Dramelia.StPL;

namespace Dramelia
{
    // モデルに属するすべてのオブジェクトの基底クラス
    public abstract unsafe class GbObject : StObject, IDisposable, ITransformable
    {
        // オブジェクトID
        protected internal GbObjectID m_objectID;
        // 名前
        protected internal string m_name;
        // 親
        protected internal GbComposite m_parent;
        // モデル
        protected internal GbModel m_model;
        // 表示状態 (VisibleFlag のビット)
        protected internal int m_state;
        // クラス参照
        protected internal GbObjectID m_classID;
        // 拡張データ (タグ)
        public Dictionary<string, object> m_xdata;
        // スキン
        protected internal List<GbSkin> m_skins;
        // 再構築フラグ
        protected bool m_rebuild;
        // 連結リストの親の中のノード
        protected internal LinkedListNode<GbObject> m_listNode;
        // 配列の親の中の位置
        protected internal int m_listIndex = -1;
        // レンダリングキャッシュ (ネイティブ)
        protected internal ap* a;
        // シーングラフ用の変換行列
        protected internal Ge3dMatrix sgTransform3D;

        /// <summary>
        /// Creates a fresh ID and points it back at this object; the back link is what lets an ID
        /// resolve to its object. The ID has no model until the model setter or a read attaches
        /// one.
        /// </summary>
        protected GbObject()
        {
            m_objectID = new GbObjectID();
            m_objectID.m_object = this;
        }

        public abstract ObjectType objectType { get; }

        public GbObject copy()
        {
            return (GbObject)Clone();
        }

        // The copy gets its own, not yet registered ID and no parent; adding it to a composite
        // registers the ID with the model.
        public override StObject postCopy()
        {
            // Runs the base copy step first, then drops the fields the copy must not share with
            // its source: ID, tree position, rendering cache and scene graph matrix. Without this
            // the copy would alias the source's slot in a parent list or its native cache.
            base.postCopy();
            m_objectID = new GbObjectID();
            m_objectID.m_object = this;
            m_parent = null;
            m_listNode = null;
            m_listIndex = -1;
            a = null;
            sgTransform3D = null;
            // Tags and skins are duplicated so edits to the copy do not reach the source. The
            // dictionary copy is shallow, so the tag values themselves are still shared.
            if (m_xdata != null)
                m_xdata = new Dictionary<string, object>(m_xdata);
            if (m_skins != null)
            {
                List<GbSkin> skins = new List<GbSkin>(m_skins.Count);
                foreach (GbSkin s in m_skins)
                    skins.Add(s == null ? null : (GbSkin)s.Clone());
                m_skins = skins;
            }
            return this;
        }

        // Properties
        public virtual GbModel model
        {
            get { return m_model; }
            set
            {
                // Re-creates the ID if Dispose cleared it, then hands the model to the ID. An
                // object moved between models therefore keeps one ID object and only that ID's
                // model changes.
                m_model = value;
                if (m_objectID == null)
                {
                    m_objectID = new GbObjectID();
                    m_objectID.m_object = this;
                }
                m_objectID.model = value;
            }
        }

        public GbObjectID objectID { get { return m_objectID; } }

        public string name { get { return m_name; } set { m_name = value; } }

        public GbComposite parent { get { return m_parent; } }

        public int state { get { return m_state; } set { m_state = value; } }

        public virtual bool rebuild { get { return m_rebuild; } set { m_rebuild = value; } }

        public int listIndex { get { return m_listIndex; } }

        public List<GbSkin> skins { get { return m_skins; } set { m_skins = value; } }

        public GbClass _class
        {
            // The class is held by ID rather than by object, so it follows whatever object the ID
            // points at, for instance after swapObjectID. It reads as null when that object is not
            // a GbClass.
            get { return m_classID == null ? null : m_classID.m_object as GbClass; }
            set { m_classID = value == null ? null : value.m_objectID; }
        }

        private void setFlag(int bit, bool on)
        {
            // The visibility properties below store negative flags: isVisible = false sets
            // VisibleFlag.Invisible. A state of 0 therefore means visible in every view and not
            // hidden.
            if (on) m_state |= bit; else m_state &= ~bit;
        }

        public bool isVisible { get { return (m_state & (int)VisibleFlag.Invisible) == 0; } set { setFlag((int)VisibleFlag.Invisible, !value); } }
        public bool isVisible2D { get { return (m_state & (int)VisibleFlag.Invisible2D) == 0; } set { setFlag((int)VisibleFlag.Invisible2D, !value); } }
        public bool isVisible3D { get { return (m_state & (int)VisibleFlag.Invisible3D) == 0; } set { setFlag((int)VisibleFlag.Invisible3D, !value); } }
        /// <summary>
        /// Unlike the three Invisible flags, whose setters invert the value, Hidden is stored as
        /// given.
        /// </summary>
        public bool isHidden { get { return (m_state & (int)VisibleFlag.Hidden) != 0; } set { setFlag((int)VisibleFlag.Hidden, value); } }

        // Predicates
        public virtual bool isEntity() { return false; }
        /// <summary>
        /// Every predicate returns false here, and each subclass overrides only the ones that
        /// describe it. Callers use them in place of type tests; layer() and testShowing, for
        /// example, rely on isLayer.
        /// </summary>
        public virtual bool isComposite() { return false; }
        public virtual bool isLinkedComposite() { return false; }
        public virtual bool isArrayedComposite() { return false; }
        public virtual bool isLayer() { return false; }
        public virtual bool isGroup() { return false; }
        public virtual bool isClass() { return false; }
        public virtual bool isBlock() { return false; }
        public virtual bool isBlockRef() { return false; }
        public virtual bool isSymbol() { return false; }
        public virtual bool isParts() { return false; }
        public virtual bool isRepeat() { return false; }
        public virtual bool isRepeated() { return false; }
        public virtual bool isMotion() { return false; }
        public virtual bool isMotioned() { return false; }
        public virtual bool isPathReplicator() { return false; }
        public virtual bool isPathReplicated() { return false; }
        public virtual bool isSwitchEffector() { return false; }
        public virtual bool isJoint() { return false; }
        public virtual bool isSlideJoint() { return false; }
        public virtual bool isRotateJoint() { return false; }
        public virtual bool isScaleJoint() { return false; }
        public virtual bool isUniScaleJoint() { return false; }
        public virtual bool isBillboardJoint() { return false; }
        public virtual bool isLight() { return false; }
        public virtual bool isIlluminant() { return false; }
        public virtual bool isBitmap() { return false; }
        public virtual bool isImage() { return false; }
        public virtual bool isMarker() { return false; }
        public virtual bool isView() { return false; }
        public virtual bool isDimension() { return false; }
        public virtual bool isLeader() { return false; }
        public virtual bool isCurve() { return false; }
        public virtual bool isGeometry() { return false; }
        public virtual bool isMesh() { return false; }
        public virtual bool isIndexedFaceSet() { return false; }
        public virtual bool isSweep() { return false; }
        public virtual bool isArchitectural() { return false; }
        public virtual bool isTopology() { return false; }
        public virtual bool isPolyline() { return false; }
        public virtual bool isLine() { return false; }
        public virtual bool isCircle() { return false; }
        public virtual bool isNurbsCurve() { return false; }
        public virtual bool isNurbsSurface() { return false; }
        public virtual bool isTrimmedSurface() { return false; }
        public virtual bool isParametric() { return false; }
        public virtual bool isConic() { return false; }
        public virtual bool isArc() { return false; }
        public virtual bool isEllipse() { return false; }
        public virtual bool isBezierCurve() { return false; }
        public virtual bool isExtrude() { return false; }
        public virtual bool isRevolve() { return false; }
        public virtual bool isSkinning() { return false; }
        public virtual bool isPlane() { return false; }
        public virtual bool isSurface() { return false; }
        public virtual bool isTriangles() { return false; }

        // Tree
        public virtual void add(GbObject o)
        {
        }

        // Detaches this object from its parent without disposing it.
        public void unlink()
        {
            // The fields are reset here as well, so the object ends up detached even when it had
            // no parent or the parent's remove leaves them set.
            GbComposite p = m_parent;
            if (p != null)
                p.remove(this);
            m_parent = null;
            m_listNode = null;
            m_listIndex = -1;
        }

        // Detaches this object; its ID keeps pointing at it (the selection updates removed
        // objects' appearance after deleting them, and undo can put them back).
        public void remove()
        {
            unlink();
        }

        // True when o is this object or lies below it.
        public bool contains(GbObject o)
        {
            // Walks up from o, so an object contains itself and a null o gives false.
            for (GbObject p = o; p != null; p = p.m_parent)
                if (ReferenceEquals(p, this))
                    return true;
            return false;
        }

        public GbComposite layer()
        {
            // Starts with this object, so a layer returns itself; null means no ancestor is a
            // layer.
            for (GbObject o = this; o != null; o = o.m_parent)
                if (o.isLayer())
                    return (GbComposite)o;
            return null;
        }

        // The outermost owner below a layer or a table: the object a user picks.
        public GbObject top()
        {
            // Climbs while the parent has a parent of its own and is not a layer. Example: layer L
            // holds group G, which holds line X. From X the parent G is not a layer, so move to G;
            // G's parent L is a layer, so stop, and the result is G. An object whose parent is the
            // root returns itself.
            GbObject o = this;
            while (o.m_parent != null && o.m_parent.m_parent != null && !o.m_parent.isLayer())
                o = o.m_parent;
            return o;
        }

        public GbObject root()
        {
            GbObject o = this;
            while (o.m_parent != null)
                o = o.m_parent;
            return o;
        }

        public GbObject plan()
        {
            // Gives the same result as root().
            return root();
        }

        public GbObject prev()
        {
            // In a linked composite, siblings are reached through the list node. Otherwise the
            // position comes from the parent's indexOf, and index 0 or a missing entry gives null.
            if (m_listNode != null)
                return m_listNode.Previous == null ? null : m_listNode.Previous.Value;
            if (m_parent != null)
            {
                int i = m_parent.indexOf(this);
                if (i > 0)
                    return m_parent[i - 1];
            }
            return null;
        }

        public GbObject next()
        {
            if (m_listNode != null)
                return m_listNode.Next == null ? null : m_listNode.Next.Value;
            if (m_parent != null)
            {
                int i = m_parent.indexOf(this);
                // The check i >= 0 covers indexOf not finding this object; the last child gives
                // null.
                if (i >= 0 && i + 1 < m_parent.childCount)
                    return m_parent[i + 1];
            }
            return null;
        }

        public virtual void swapObject(GbObject o)
        {
        }

        internal virtual void swapObjectID(GbObject o)
        {
            // Exchanges identities so that references held by ID move along with them. Both back
            // links are rewritten afterward; otherwise each ID would still resolve to its old
            // object.
            GbObjectID id = m_objectID;
            m_objectID = o.m_objectID;
            o.m_objectID = id;
            if (m_objectID != null) m_objectID.m_object = this;
            if (o.m_objectID != null) o.m_objectID.m_object = o;
        }

        public virtual GbObject findType(Type type)
        {
            // This base checks only the object itself; IsInstanceOfType also matches subclasses of
            // type.
            return type.IsInstanceOfType(this) ? this : null;
        }

        public virtual List<GbObject> explode()
        {
            return null;
        }

        // Closure walk: null goes on, false skips this object's children, any other value stops the walk.
        public object do_(IBlockClosure block) { return walk(block.value, false); }

        /// <summary>
        /// Wraps the delegate into a Func so both closure kinds share walk.
        /// </summary>
        public object do_(DelegateClosure block) { return walk(o => block(o), false); }

        public object reverseDo_(IBlockClosure block) { return walk(block.value, true); }

        public object reverseDo_(DelegateClosure block) { return walk(o => block(o), true); }

        private object walk(Func<GbObject, object> block, bool reverse)
        {
            // Pre-order: the block sees a parent before any of its children. Example: if the block
            // returns false at a group, that call returns null at once, the group's children are
            // skipped, and the walk goes on with the group's next sibling. Any other non-null
            // result, such as an object, passes up unchanged through every level and ends the
            // whole walk.
            object r = block(this);
            if (r is bool && !(bool)r)
                return null;
            if (r != null)
                return r;
            foreach (GbObject c in doMembers(reverse))
            {
                r = c.walk(block, reverse);
                if (r != null)
                    return r;
            }
            return null;
        }

        // Children visited by do_: a snapshot, so closures may edit the tree; a switch effector
        // offers only its chosen member unless GbSwitchEffector.IsDoAllMember is set.
        private static readonly GbObject[] NoMembers = new GbObject[0];

        private IList<GbObject> doMembers(bool reverse)
        {
            GbComposite c = this as GbComposite;
            if (c == null)
                return NoMembers; // a leaf: no list is made for it
            List<GbObject> list = new List<GbObject>();
            if (isSwitchEffector() && !GbSwitchEffector.IsDoAllMember)
            {
                // which picks one child by index, and a null slot gives an empty list. Reverse is
                // not applied here because there is at most one member.
                GbObject o = c[((GbSwitchEffector)this).which];
                if (o != null) list.Add(o);
                return list;
            }
            // The children are copied first, so additions or removals made by the block do not
            // disturb this enumeration. Such changes are only seen by a later walk.
            foreach (GbObject o in c)
                list.Add(o);
            if (reverse)
                list.Reverse();
            return list;
        }

        // Selection
        public bool isSelected()
        {
            GbModel md = m_model;
            // Each link of the chain may be null, and any missing piece counts as not selected.
            return md != null && md.selection != null && md.selection.isSelected(this);
        }

        public bool isLastSelected()
        {
            GbModel md = m_model;
            // Compares by identity against the selection's last element.
            return md != null && md.selection != null && ReferenceEquals(md.selection.last(), this);
        }

        // Visibility: own flags, then the class and the layer; Lock beats Gray.
        public DrawStatus testShowing(GbProjection projection)
        {
            // The hide mask adds the 2D or the 3D invisible bit only for the projection in use. A
            // Parallel2D projection checks Invisible2D, any other projection checks Invisible3D,
            // and no projection checks neither.
            int hide = (int)(VisibleFlag.Invisible | VisibleFlag.Hidden);
            if (projection != null)
                hide |= projection.projectionType == ProjectionType.Parallel2D ? (int)VisibleFlag.Invisible2D : (int)VisibleFlag.Invisible3D;
            int s = m_state;
            GbClass cl = _class;
            if (cl != null)
                s |= cl.m_state;
            // A layer's own state is already in s, so it is not ORed in again. Because the flags
            // combine by OR, a hidden class or layer hides every member even when the object's own
            // bits are clear.
            if (!isLayer())
            {
                GbComposite l = layer();
                if (l != null)
                    s |= l.m_state;
            }
            if ((s & hide) != 0)
                return DrawStatus.Invisible;
            // Checks are ordered Invisible, then Lock, then Gray. Example: own state 0 with a
            // layer state of Lock|Gray gives Lock.
            if ((s & (int)VisibleFlag.Lock) != 0)
                return DrawStatus.Lock;
            if ((s & (int)VisibleFlag.Gray) != 0)
                return DrawStatus.Gray;
            return DrawStatus.Visible;
        }

        public bool isShowing(GbProjection projection)
        {
            // Gray and Lock objects still count as showing.
            return testShowing(projection) != DrawStatus.Invisible;
        }

        // Matrices
        // Product of the joints from the outermost ancestor down to this object; null when none.
        public Ge3dMatrix getJointMatrix(GbProjection projection)
        {
            List<GbAbstractJoint> joints = null;
            // The walk starts with this object, so a joint includes its own matrix. Joints are
            // inserted at the front while climbing, so the list runs outermost first: outer A and
            // inner B give [A, B]. Each productJointMatrix folds its matrix into m in that order.
            for (GbObject o = this; o != null; o = o.m_parent)
            {
                if (o.isJoint())
                {
                    if (joints == null) joints = new List<GbAbstractJoint>();
                    joints.Insert(0, (GbAbstractJoint)o);
                }
            }
            if (joints == null)
                return null;
            Ge3dMatrix m = new Ge3dMatrix();
            bool used = false;
            foreach (GbAbstractJoint j in joints)
                used |= j.productJointMatrix(projection, m);
            // If every productJointMatrix call returns false, null is returned instead of the
            // untouched matrix.
            return used ? m : null;
        }

        public virtual Ge3dMatrix getSkinMatrix(int index)
        {
            // A null list, an out-of-range index or an empty slot gives null instead of throwing.
            if (m_skins == null || index < 0 || index >= m_skins.Count || m_skins[index] == null)
                return null;
            return m_skins[index].getMatrix();
        }

        // Position of the block reference or block that holds this object; null outside blocks.
        public Ge3dMatrix getBlockMatrix()
        {
            // Starts at the parent, so a block or block reference does not use its own position;
            // the nearest enclosing one wins.
            for (GbObject o = m_parent; o != null; o = o.m_parent)
            {
                if (o.isBlockRef())
                    return ((GbBlockRef)o).position;
                if (o.isBlock())
                    return ((GbBlock)o).position;
            }
            return null;
        }

        // A representative point: the centre of the bounding box.
        public virtual Ge3dPoint getSamplePoint()
        {
            // The base boundingBox leaves the box as constructed, so the point depends on a
            // subclass override filling it. No projection is passed.
            Ge3dBox box = new Ge3dBox();
            boundingBox(box, null);
            return box.center();
        }

        // References
        public virtual bool isUsed(GbObjectID id)
        {
            // IDs are compared by reference, so only the same ID instance matches; another ID
            // carrying the same number does not. Skins are checked as well.
            if (id == null)
                return false;
            if (m_classID != null && ReferenceEquals(m_classID, id))
                return true;
            if (m_skins != null)
                foreach (GbSkin s in m_skins)
                    if (s != null && s.isUsed(id))
                        return true;
            return false;
        }

        public virtual void changeReferenceID(Dictionary<GbObjectID, GbObjectID> changeMap)
        {
            // The class reference is rewritten only when the map has an entry for it; unmapped IDs
            // are kept. Skins rewrite their own references.
            if (m_classID != null && changeMap.ContainsKey(m_classID))
                m_classID = changeMap[m_classID];
            if (m_skins != null)
                foreach (GbSkin s in m_skins)
                    if (s != null)
                        s.changeReferenceID(changeMap);
        }

        // Copies the attributes (name, visibility, class, tags), not the shape.
        public virtual void copyToProperty(GbObject o)
        {
            // The ID, parent, skins and geometry are not copied. The class ID is shared by
            // reference, and the tag dictionary is new while its values are shared.
            if (o == null)
                return;
            o.m_name = m_name;
            o.m_state = m_state;
            o.m_classID = m_classID;
            o.m_xdata = m_xdata == null ? null : new Dictionary<string, object>(m_xdata);
        }

        // Appearance
        public virtual GbMaterial drawingMaterial(GbAbstractContext rc)
        {
            return null;
        }

        public virtual GraphicsPen drawingPen(GbAbstractContext rc)
        {
            // Assembled from the overridable dash, colour and weight hooks, so subclasses usually
            // override those instead of this method.
            PenStyle style;
            float[] pattern;
            drawingDash(out style, out pattern);
            return new GraphicsPen(style, drawingPenColor(rc), drawingPenWeight(rc), pattern);
        }

        public virtual GbBrush drawingBrush(GbAbstractContext rc)
        {
            // A fully transparent colour (alpha 0, the default below) means no brush, so unfilled
            // objects return null.
            Color c = drawingBrushColor(rc);
            return c.A == 0 ? null : new GbBrush(c);
        }

        protected virtual Color drawingPenColor(GbAbstractContext rc)
        {
            return Color.Black;
        }

        protected virtual Color drawingBrushColor(GbAbstractContext rc)
        {
            return Color.Transparent;
        }

        protected virtual int drawingPenWeight(GbAbstractContext rc)
        {
            return 0;
        }

        protected virtual void drawingDash(out PenStyle dashStyle, out float[] dashPattern)
        {
            dashStyle = PenStyle.Solid;
            dashPattern = null;
        }

        public virtual bool applyNamedMaterial(string name, GbMaterial material)
        {
            return false;
        }

        public virtual GbMaterial getNamedMaterial(string name)
        {
            return null;
        }

        public virtual void updateAppearance()
        {
            // updateAppearance, update and clearRenderingCache all just drop the cache at this
            // level; the next render rebuilds it.
            deleteRenderingCache();
        }

        public virtual void setAppearance(GbMaterial material)
        {
        }

        public virtual void deleteRenderingCache()
        {
            // This only sets the pointer to null.
            a = null;
        }

        public virtual void clearRenderingCache()
        {
            deleteRenderingCache();
        }

        public virtual void update()
        {
            deleteRenderingCache();
        }

        // Geometry
        public virtual void transformBy(Ge3dMatrix m)
        {
            // The base changes no geometry. It drops the cache so that an override which calls the
            // base still triggers a rebuild.
            deleteRenderingCache();
        }

        public virtual void transformBy(Ge2dMatrix m)
        {
            deleteRenderingCache();
        }

        public virtual void translateBy(ref Ge3dPoint v)
        {
            deleteRenderingCache();
        }

        public virtual void translateBy(ref Ge2dPoint v)
        {
            deleteRenderingCache();
        }

        public virtual void rotateBy(double angle)
        {
            // rotateBy, scaleBy, mirrorBy and doTurn all route to a transformBy overload, so
            // overriding transformBy covers them.
            transformBy(Ge3dMatrix.Rotate(angle));
        }

        public virtual void scaleBy(Ge3dMatrix m)
        {
            transformBy(m);
        }

        public virtual void scaleBy(ref Ge3dPoint p)
        {
            transformBy(Ge3dMatrix.Scale(ref p));
        }

        public virtual void scaleBy(ref Ge2dPoint p)
        {
            transformBy(Ge2dMatrix.Scale(ref p));
        }

        public virtual void mirrorBy(Ge3dMatrix m)
        {
            transformBy(m);
        }

        public virtual void doTurn(Ge3dMatrix m)
        {
            transformBy(m);
        }

        public virtual void doTurn(Ge2dMatrix m)
        {
            transformBy(m);
        }

        public virtual bool parametric(GbParametricParam param)
        {
            // The base has no parameters to apply and reports success.
            return true;
        }

        public virtual Ge3dPoint[] getGripPoints()
        {
            return null;
        }

        public virtual void setGripPoints(Ge3dPoint[] points, int[] indexes)
        {
        }

        // Drawing
        public virtual void boundingBox(Ge3dBox box, GbProjection projection)
        {
        }

        public virtual void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
        }

        public virtual void displayText(GbGraphicsContext gc, GbGraphicsWork buffer)
        {
        }

        // Leaves put their mesh and edge lines into the scene graph.
        public virtual void renderOn(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            // The pen is computed once and shared by mesh creation and line creation.
            GraphicsPen pen = drawingPen(rc);
            createSGMesh(rc, buffer, pen, drawingMaterial(rc));
            createSGLines(rc, buffer, pen);
        }

        public virtual void renderText(GlRenderingContext rc, GbGraphicsWork buffer)
        {
        }

        public virtual void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
        }

        public virtual void renderEdge(GlRenderingContext rc, GbGraphicsWork buffer, [MarshalAs(UnmanagedType.U1)] bool enableBreak)
        {
            renderEdge(rc, buffer, drawingPen(rc), enableBreak);
        }

        public virtual bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            return false;
        }

        public virtual void addSortedDrawOrder(List<GbObject> objects, List<GbObject> sortedList)
        {
            // A leaf adds itself when it is listed or selected. List.Contains is a linear search,
            // so running this over many leaves grows with list length times leaf count.
            if (objects.Contains(this))
                sortedList.Add(this);
        }

        public virtual void addSortedDrawOrder(GbSelection selection, List<GbObject> sortedList)
        {
            if (selection.isSelected(this))
                sortedList.Add(this);
        }

        public virtual void setVisibleSGMesh(GlRenderingContext rc, DrawStatus drawStatus)
        {
        }

        public virtual void setVisibleSGEdge(GlRenderingContext rc, DrawStatus drawStatus)
        {
        }

        public virtual void setVisibleSGShape(GlRenderingContext rc, DrawStatus drawStatus)
        {
            setVisibleSGMesh(rc, drawStatus);
            setVisibleSGEdge(rc, drawStatus);
        }

        public virtual void createSGMesh(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen, GbMaterial material)
        {
        }

        public virtual void createSGLines(GlRenderingContext rc, GbGraphicsWork buffer, GraphicsPen pen)
        {
            // Resets the static line buffer size to zero before setSGLines fills it. Lines are
            // added only when setSGLines returns true and CreateSGLines returns a non-null mesh;
            // the base setSGLines returns false, so such leaves add no lines.
            SGSceneGraph.SetLineBufferSize(0uL);
            if (setSGLines(rc, buffer))
            {
                SgMesh* lines = rc.sceneGraph.CreateSGLines(pen);
                if (lines != null)
                    rc.sceneGraph.AddLine(this, lines);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal virtual bool setSGLines(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            return false;
        }

        // Archive record: version, name, state, ID number, class number, tags, skins.
        public override void writeObject(ObjectWriter writer)
        {
            // The record starts with version 0. IDs are written as their numbers, with -1 for
            // none, and readers rebuild them through the model. Tag values are written with
            // ToString(), so non-string values come back as strings.
            writer.write7BitEncodedInt(0);
            writer.write(m_name);
            writer.write7BitEncodedInt(m_state);
            writer.write7BitEncodedInt(m_objectID == null ? -1 : m_objectID.m_number);
            writer.write7BitEncodedInt(m_classID == null ? -1 : m_classID.m_number);
            writer.write7BitEncodedInt(m_xdata == null ? 0 : m_xdata.Count);
            if (m_xdata != null)
            {
                foreach (KeyValuePair<string, object> kv in m_xdata)
                {
                    writer.write(kv.Key);
                    writer.write(kv.Value == null ? null : kv.Value.ToString());
                }
            }
            writer.write7BitEncodedInt(m_skins == null ? 0 : m_skins.Count);
            if (m_skins != null)
            {
                foreach (GbSkin s in m_skins)
                {
                    // A presence flag precedes each skin, so null entries survive the round trip
                    // and keep their indexes.
                    writer.write(s != null);
                    if (s != null)
                        writer.write(s, false);
                }
            }
        }

        public override void readObject(ObjectReader reader)
        {
            GbModel md = reader.model as GbModel;
            // The version is read to keep the stream in step; the fields after it must follow
            // writeObject's order exactly.
            reader.read7BitEncodedInt();
            m_name = reader.readString();
            m_state = reader.read7BitEncodedInt();
            // Besides the ID, this also attaches the model when one is available.
            setObjectNumber(reader.read7BitEncodedInt(), md);
            m_classID = referenceOf(reader.read7BitEncodedInt(), md);
            int n = reader.read7BitEncodedInt();
            // A count of 0 leaves m_xdata null. Since writeObject writes a null dictionary as 0,
            // an empty dictionary also reads back as null.
            m_xdata = n > 0 ? new Dictionary<string, object>(n) : null;
            for (int i = 0; i < n; i++)
            {
                string key = reader.readString();
                // A null key is stored under "", and a later duplicate key overwrites an earlier
                // one.
                m_xdata[key ?? ""] = reader.readString();
            }
            n = reader.read7BitEncodedInt();
            m_skins = n > 0 ? new List<GbSkin>(n) : null;
            for (int i = 0; i < n; i++)
                m_skins.Add(reader.readBoolean() ? (GbSkin)reader.read() : null);
        }

        // A read object keeps the number it was written with, so references by number resolve.
        private void setObjectNumber(int number, GbModel md)
        {
            // With a model and a number of 0 or more, the model supplies the ID for that number;
            // for example, 42 gives md.newObjectID(42). Otherwise a free ID keeps the raw number,
            // such as -1.
            if (number >= 0 && md != null)
            {
                m_objectID = md.newObjectID(number);
                m_objectID.m_object = this;
                m_model = md;
            }
            else
            {
                m_objectID = new GbObjectID();
                m_objectID.m_object = this;
                m_objectID.m_number = number;
            }
        }

        private static GbObjectID referenceOf(int number, GbModel md)
        {
            // References use the same model lookup by number as setObjectNumber. A negative number
            // or a missing model gives no reference.
            return (number >= 0 && md != null) ? md.newObjectID(number) : null;
        }

        // Speed block: length-prefixed name, state, ID number, class number, tags, skins.
        public virtual void writeToSpeed(BinaryWriter writer)
        {
            // Writes the same fields as writeObject, without the version, framed by
            // StObject.WriteBlock. The order must match readFromSpeed.
            StObject.WriteBlock(writer, w =>
            {
                StObject.WriteString(w, m_name);
                StObject.Write7BitEncodedInt(w, m_state);
                StObject.Write7BitEncodedInt(w, m_objectID == null ? -1 : m_objectID.m_number);
                StObject.Write7BitEncodedInt(w, m_classID == null ? -1 : m_classID.m_number);
                StObject.Write7BitEncodedInt(w, m_xdata == null ? 0 : m_xdata.Count);
                if (m_xdata != null)
                {
                    foreach (KeyValuePair<string, object> kv in m_xdata)
                    {
                        StObject.WriteString(w, kv.Key);
                        StObject.WriteString(w, kv.Value == null ? null : kv.Value.ToString());
                    }
                }
                StObject.Write7BitEncodedInt(w, m_skins == null ? 0 : m_skins.Count);
                if (m_skins != null)
                {
                    foreach (GbSkin s in m_skins)
                    {
                        w.Write(s != null);
                        if (s != null)
                            s.writeToSpeed(w);
                    }
                }
            });
        }

        public virtual void readFromSpeed(BinaryReader reader, GbModel model)
        {
            // ReadBlock reads back the block that WriteBlock framed, and the lambda consumes
            // fields in the order they were written.
            StObject.ReadBlock(reader, r =>
            {
                m_name = StObject.ReadString(r);
                m_state = StObject.Read7BitEncodedInt(r);
                setObjectNumber(StObject.Read7BitEncodedInt(r), model);
                m_classID = referenceOf(StObject.Read7BitEncodedInt(r), model);
                int n = StObject.Read7BitEncodedInt(r);
                m_xdata = n > 0 ? new Dictionary<string, object>(n) : null;
                for (int i = 0; i < n; i++)
                {
                    string key = StObject.ReadString(r);
                    m_xdata[key ?? ""] = StObject.ReadString(r);
                }
                n = StObject.Read7BitEncodedInt(r);
                m_skins = n > 0 ? new List<GbSkin>(n) : null;
                for (int i = 0; i < n; i++)
                {
                    GbSkin s = null;
                    if (r.ReadBoolean())
                    {
                        // Skins are constructed directly as GbSkin here, while the archive reader
                        // gets them from reader.read().
                        s = new GbSkin();
                        s.readFromSpeed(r, model);
                    }
                    m_skins.Add(s);
                }
            });
        }

        // One record of the flat speed stream: object type and parent number, then the body.
        public virtual bool writeSpeedBlock(BinaryWriter writer)
        {
            // The type code and the parent number come before the body; the parent number is -1
            // for a root or a parent without an ID. This method returns true at this level.
            StObject.Write7BitEncodedInt(writer, (int)objectType);
            StObject.Write7BitEncodedInt(writer, (m_parent == null || m_parent.m_objectID == null) ? -1 : m_parent.m_objectID.m_number);
            writeToSpeed(writer);
            return true;
        }

        // Lifetime
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // The ID is disposed only while it still points at this object, so an ID already
                // handed to another object by swapObjectID is left alone.
                GbObjectID id = m_objectID;
                if (id != null && ReferenceEquals(id.m_object, this))
                    id.Dispose();
                m_objectID = null;
                // Leave the parent's list (refused while the parent disposes all its children).
                if (m_parent != null && (m_listNode != null ? m_listNode.List != null && ReferenceEquals(m_listNode.Value, this) : !(m_parent is GbLinkedComposite)))
                    m_parent.remove(this);
                m_parent = null;
                m_listNode = null;
                a = null;
            }
        }

        public void Dispose()
        {
            // Finalization is suppressed because disposal has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

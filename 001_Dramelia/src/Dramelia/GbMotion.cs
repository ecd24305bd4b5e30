/*
 * Groups child objects with a list of motion elements, where each element is a slide, rotate or
 * bend tagged with a motion number. For a motion number and a frame value, motionParam multiplies
 * the matching elements into one matrix. renderOn turns that matrix into rotation angles and a
 * center for the scene graph. doMotion instead hides the children and adds transformed copies
 * inside a GbMotioned child, which restore later makes visible again and disposes. Geometry edits,
 * copying, parametric updates and serialization act on both the base children and m_elements, so
 * the motion definitions stay aligned with the geometry they move.
 */
using System;
using System.Collections.Generic;

using Dramelia.StPL;

namespace Dramelia
{
    //----------<<< import from CATIA, StGeometriesPlG, GbComposite.h/cpp >>>>>----------
    public class GbMotion : GbLinkedComposite
    {
        /// <summary>
        /// Motion definitions, kept in list order because motionParam multiplies them in that
        /// order; postCopy and readObject replace the whole list.
        /// </summary>
        protected List<GbMotionElem> m_elements = null;

        //-------------<<< C#-S用 Cloneメソッド記述 >>>-------------

        public GbMotion CreateCopy()
        {
            return (GbMotion)this.Clone();
        }
        public GbMotion clone()
        {
            // MemberwiseClone copies only the reference, so the clone and the source share one
            // m_elements list until postCopy gives the copy its own.
            GbMotion obj = (GbMotion)this.MemberwiseClone();
            return obj;
        }

        //-------------------<<< externalAccess method >>>--------------------

        public List<GbMotionElem> elements
        {
            get { return m_elements; }
            set { m_elements = value; }
        }

        //------------------<<< Constructor / Destructor / Releace >>>-------------------

        public GbMotion()
        {
            try
            {
                // Starting with an empty list lets the loops over m_elements.Count run without a
                // null check.
                m_elements = new List<GbMotionElem>();
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        //------------------------<<< Query function >>>------------------------

        public override bool isMotion()
        {
            return true;
        }
        public override ObjectType objectType { get { return ObjectType.Motion; } }

        //--------------------------<<< Operator method >>>-------------------------

        public override StObject postCopy()
        {
            // After the base copy step, each element is cloned into a new list, so editing the
            // copy's motions cannot change the source object's motions.
            base.postCopy();

            //----<<< copy elements >>>----
            List<GbMotionElem> oa = new List<GbMotionElem>(m_elements.Count);
            for (int i = 0; i < m_elements.Count; i++)
            {
                GbMotionElem oe = (GbMotionElem)m_elements[i].Clone();
                oa.Add(oe);
            }
            m_elements = oa;

            return this;
        }

        //================================ C++>C# Bbjectインターフェースメソッド ================================//

        public override List<GbObject> explode()
        {
            // Flattens the children: composite children are exploded recursively and their pieces
            // added, and other children are copied; a child that explodes to null adds nothing.
            List<GbObject> result = new List<GbObject>();

            foreach (GbObject _obj in this)
            {
                if (_obj.isComposite())
                {
                    List<GbObject> obs = _obj.explode();
                    if (obs == null)
                        continue;
                    foreach (GbObject ob in obs)
                        result.Add(ob);
                }
                else
                {
                    result.Add(_obj.copy());
                }
            }

            // An empty result is returned as null rather than an empty list.
            return ((result.Count == 0) ? null : result);
        }
        public override void translateBy(ref Ge3dPoint v)
        {
            // The element definitions are moved along with the geometry so their start and end
            // points stay on the parts they drive.
            base.translateBy(ref v);
            for (int i = 0; i < m_elements.Count; i++)
                m_elements[i].translateBy(ref v);
        }
        public override void translateBy(ref Ge2dPoint v)
        {
            base.translateBy(ref v);
            for (int i = 0; i < m_elements.Count; i++)
                m_elements[i].translateBy(ref v);
        }
        public override void transformBy(Ge3dMatrix m)
        {
            base.transformBy(m);
            for (int i = 0; i < m_elements.Count; i++)
                m_elements[i].transformBy(m);
        }
        public override void transformBy(Ge2dMatrix m)
        {
            base.transformBy(m);
            for (int i = 0; i < m_elements.Count; i++)
                m_elements[i].transformBy(m);
        }
        public override void doTurn(Ge3dMatrix m)
        {
            // Turning is skipped entirely when this motion or any descendant carries NoTurn; the
            // elements are turned with transformBy, not doTurn.
            if (canTurn())
            {
                base.doTurn(m);
                for (int i = 0; i < m_elements.Count; i++)
                    m_elements[i].transformBy(m);
            }
        }
        public override void doTurn(Ge2dMatrix m)
        {
            if (canTurn())
            {
                base.doTurn(m);
                for (int i = 0; i < m_elements.Count; i++)
                    m_elements[i].transformBy(m);
            }
        }

        //==============================<<< only method >>>==============================//

        public bool canTurn()
        {
            bool ret = false;
            // The NoTurn flag on this motion blocks turning at once; otherwise isTurnable checks
            // the whole subtree.
            if ((parametricFlag & (byte)ParametricFlag.NoTurn) == 0)
                ret = isTurnable(this);
            return ret;
        }

        //====================<<< 7.32e 以前ライブラリ関数のままコピー >>>=====================//

        public override void renderOn(GlRenderingContext rc, GbGraphicsWork buffer)
        {
            // With motionParam of zero or less, the group is drawn with zero rotation and a zero
            // center.
            Ge3dPoint center = Ge3dPoint.Zero;
            Ge3dPoint rotate = Ge3dPoint.Zero;
            int ml = rc.motionParam;
            if (ml > 0)
            {
                Ge3dMatrix m1 = motionParam(rc.motionNumber, ml);

                // Reads angles back from the composed matrix: the arcsine of w.x gives one angle,
                // and when its cosine is not near zero the other two come from atan2 of the w and
                // u/v terms divided by that cosine.
                double z = Math.Asin(m1.w.x);
                double c = Math.Cos(z);
                if (Math.Abs(c) > 0.005)
                {
                    double x = Math.Atan2(-(m1.w.y / c), m1.w.z / c);
                    double y = Math.Atan2(-(m1.v.x / c), m1.u.x / c);
                    center = m1.t;
                    rotate.x = x;
                    rotate.y = z;
                    rotate.z = y;
                }
                else
                {
                    // When the cosine is 0.005 or less, the other two angles cannot be separated,
                    // so the first is fixed at 0 and the last is taken from u.y and v.y.
                    double x = 0;
                    double y = Math.Atan2(m1.u.y, m1.v.y);
                    center = m1.t;
                    rotate.x = x;
                    rotate.y = z;
                    rotate.z = y;
                }
            }
            // BeginMotionGroup and EndGroup must bracket the base rendering so the children are
            // drawn inside this motion's group.
            rc.sceneGraph.BeginMotionGroup(this, rotate, center);
            base.renderOn(rc, buffer);
            rc.sceneGraph.EndGroup();
        }
        public void doMotion(int number, int param)
        {
            // Restoring first removes earlier motioned copies, so repeated calls do not stack; a
            // param of 0 or an empty element list leaves the object only restored.
            restore();
            if ((param != 0) && (m_elements.Count != 0))
            {
                List<GbEntity> copy = new List<GbEntity>();
                foreach (GbEntity e in this)
                {
                    // Originals are hidden rather than removed so restore can show them again.
                    copy.Add(e.CreateCopy());
                    e.isVisible = false;
                }

                // The GbMotioned child is added only after the loop, so the collection is not
                // changed while it is being enumerated.
                GbMotioned motioned = getMotioned();
                motioned.addArray(copy);

                Ge3dMatrix m1 = motionParam(number, param);
                motioned.transformBy(m1);
            }
        }
        public void getMotionNumbers(List<byte> array)
        {
            // Appends only numbers not already present, so the caller can pass one list through
            // several motions and get a distinct set.
            for (int i = 0; i < m_elements.Count; i++)
            {
                if (array.Contains(m_elements[i].number) == false)
                    array.Add(m_elements[i].number);
            }
        }
        public int isFindRotateElements(int number)
        {
            // Counts only Rotate elements with the given number; Bend elements are not counted,
            // and a null list gives 0.
            int ret = 0;

            var _elements = m_elements;
            if (_elements != null)
            {
                foreach (var ele in _elements)
                {
                    if (ele.number == number)
                    {
                        if (ele.mode == Motion.Rotate)
                            ret++;
                    }
                }
            }

            return ret;
        }
        public List<Ge2dCurve> motionClosedPolygon(Ge3dMatrix matrix, int digits)
        {
            // Collects outlines of the direct children except nested GbMotion objects, which
            // motionOpenedPolygon handles.
            List<Ge2dCurve> curves = new List<Ge2dCurve>();
            foreach (var obj in this)
            {
                if (obj is GbMotion)
                    continue;
                motionPolygon(obj, matrix, curves);
            }

            //-------- round point coordinates -------- 2016/10/03
            foreach (var curve in curves)
            {
                Ge2dPolyline _poly = curve as Ge2dPolyline;
                if (_poly != null && _poly.points != null)
                {
                    for (int i = 0; i < _poly.pointCount; i++)
                    {
                        // Rounds each polyline point to the given number of decimals, for example
                        // 3.14159 with digits 2 becomes 3.14; Math.Round rounds exact halves to
                        // even by default.
                        double yy = System.Math.Round(_poly.points[i].y, digits);
                        double xx = System.Math.Round(_poly.points[i].x, digits);
                        _poly.points[i].x = xx;
                        _poly.points[i].y = yy;
                    }
                }
            }
            //-------- round point coordinates --------

            return curves;
        }
        public List<Ge2dCurve> motionOpenedPolygon(Ge3dMatrix matrix, int digits)
        {
            // Only nested GbMotion children are passed to motionPolygon here, the complement of
            // motionClosedPolygon.
            List<Ge2dCurve> curves = new List<Ge2dCurve>();
            foreach (var obj in this)
            {
                if (obj is GbMotion)
                    motionPolygon(obj, matrix, curves);
            }

            //-------- round point coordinates -------- 2016/10/03
            foreach (var curve in curves)
            {
                Ge2dPolyline _poly = curve as Ge2dPolyline;
                if (_poly != null && _poly.points != null)
                {
                    for (int i = 0; i < _poly.pointCount; i++)
                    {
                        double yy = System.Math.Round(_poly.points[i].y, digits);
                        double xx = System.Math.Round(_poly.points[i].x, digits);
                        _poly.points[i].x = xx;
                        _poly.points[i].y = yy;
                    }
                }
            }
            //-------- round point coordinates --------

            return curves;
        }
        public static List<GbMotion> Find(GbParts parts, bool isNeedMotioned, int number)
        {
            List<GbMotion> motions = new List<GbMotion>();
            foreach (var obj in parts)
            {
                // Each top-level object of parts is searched depth-first by enumMotion, so motions
                // nested at any depth are found.
                enumMotion(obj, motions, isNeedMotioned, number);
            }
            return motions;
        }
        public override bool parametric(GbParametricParam param)
        {
            // Stops at the first failure, so elements after a failing one are not updated.
            if (!base.parametric(param))     // primitive method
                return false;
            for (int i = 0; i < m_elements.Count; i++)
                if (!m_elements[i].parametric(param))
                    return false;
            return true;
        }
        public override void writeObject(ObjectWriter writer)
        {
            base.writeObject(writer);
            // The stream layout is: base data, a reserved zero integer, the element count, then
            // each element; readObject reads in the same order.
            writer.write7BitEncodedInt(0); //Reserve int

            int _size = m_elements.Count;
            writer.write7BitEncodedInt(_size);
            for (int i = 0; i < _size; i++)
                writer.write(m_elements[i], false);
        }
        public override void readObject(ObjectReader reader)
        {
            base.readObject(reader);
            // The reserved integer is read and discarded to stay aligned with writeObject.
            reader.read7BitEncodedInt();    //Reserve int
            int _size = reader.read7BitEncodedInt();
            m_elements = new List<GbMotionElem>(_size);
            for (int i = _size; i > 0; i--)
                m_elements.Add(reader.read() as GbMotionElem);
        }

        //================================ ローカルメソッド ================================//

        protected Ge3dMatrix motionParam(int number, int frame)
        {
            Ge3dMatrix _result = new Ge3dMatrix();
            Ge3dPoint _offset = new Ge3dPoint();
            var _elements = m_elements;
            // The cast keeps the division from being integer division, so frame 50 gives a factor
            // of 0.5 and frame 100 applies each element fully.
            double fc = (double)frame / 100;
            int _size = _elements.Count;

            for (int ii = 0; ii < _size; ii++)
            {
                var element = _elements[ii];
                // Every element with this number contributes, and each one's matrix is multiplied
                // into the result in list order.
                if (element.number == number)
                {
                    Ge3dMatrix m = new Ge3dMatrix();
                    switch (element.mode)
                    {
                        case Motion.Slide:          // 平行移動
                            {
                                // The slide is scaled by the factor: start (0,0,0), end (10,0,0)
                                // and frame 50 give a translation of (5,0,0).
                                _offset = element.endPoint - element.startPoint;
                                _offset.mul(fc);
                                m.product(Ge3dMatrix.Translate(ref _offset));
                                break;
                            }
                        case Motion.Rotate:         // 回転
                            {
                                // Rotates by increase times the factor about the cross product of
                                // xVector and yVector, pivoting at startPoint.
                                double dRad = element.increase * fc;
                                Ge3dPoint xVector = element.xVector;
                                Ge3dPoint yVector = element.yVector;
                                Ge3dPoint axis = Ge3dPoint.CrossProduct(ref xVector, ref yVector);
                                Ge3dPoint startPoint = element.startPoint;
                                m.product(Ge3dMatrix.Rotate(ref startPoint, ref axis, dRad));
                                break;
                            }
                        case Motion.Bend:           // 折返し
                            {
                                double dRad = element.increase * fc;
                                Ge3dPoint xVector = element.xVector;
                                Ge3dPoint yVector = element.yVector;
                                Ge3dPoint axis = Ge3dPoint.CrossProduct(ref xVector, ref yVector);
                                Ge3dPoint startPoint = element.startPoint;
                                m.product(Ge3dMatrix.Rotate(ref startPoint, ref axis, dRad));
                                Ge3dPoint endPoint = element.endPoint;
                                double d = startPoint.distance(ref endPoint);
                                // deg is the angle of the offset across the start-to-end distance
                                // d; the shift below is 2*(d - d/cos(deg)*cos(dRad-deg)) along
                                // that direction, which is 0 when dRad is 0 because cos(-deg)
                                // equals cos(deg).
                                double deg = Math.Atan2(element.offset, d);
                                _offset = element.endPoint - element.startPoint;
                                _offset.normalize();
                                // With offset 0, deg is 0 and the shift is 2d(1 - cos dRad), so a
                                // quarter turn shifts by 2d.
                                _offset.mul((d - d / Math.Cos(deg) * Math.Cos(dRad - deg)) * 2.0);
                                m.product(Ge3dMatrix.Translate(ref _offset));
                                break;
                            }
                    }
                    _result.product(m);
                }
            }
            return _result;
        }
        protected void motionPolygon(GbObject obj, Ge3dMatrix matrix, List<Ge2dCurve> result)
        {
            // Composite objects are walked recursively, and null children are skipped.
            if (obj.isComposite())
            {
                foreach (var _obj in (GbComposite)obj)
                {
                    if (_obj != null)
                        motionPolygon(_obj, matrix, result);
                }
            }
            else if (obj.isSweep())
            {
                // Works on a clone so the stored geometry is not moved; the sweep is exploded into
                // polylines and each is projected to 2D.
                Gb3dSweep tmp = obj.Clone() as Gb3dSweep;
                tmp.transformBy(matrix);
                var tmpArr = tmp.sweep.explode();
                if (tmpArr != null)
                {
                    foreach (var line in tmpArr)
                    {
                        Ge2dPolyline _poly = ((Ge3dPolyline)line).as2dCurve() as Ge2dPolyline;
                        double _area = _poly.Area();
                        // Outlines with an absolute area of 1e-6 or less are dropped as
                        // degenerate.
                        if (Math.Abs(_area) > 0.000001)
                            result.Add(_poly);
                    }
                }
            }
            else if (obj.isCurve())
            {
                // A plain curve is handled the same way: the clone is transformed, projected to 2D
                // and kept only if its area is non-negligible.
                GbCurve tmp = obj.Clone() as GbCurve;
                tmp.transformBy(matrix);
                Ge2dPolyline _poly = tmp.curve.as2dCurve().asPolyline();
                double _area = _poly.Area();
                if (Math.Abs(_area) > 0.000001)
                    result.Add(_poly);
            }
        }
        protected static void enumMotion(GbObject obj, List<GbMotion> motions, bool isNeesMotioned, int number)
        {
            if (obj.isMotion())
            {
                GbMotion motion = obj as GbMotion;
                // Without filtering, every motion is collected.
                if (isNeesMotioned == false)
                {
                    motions.Add(motion);
                }
                else
                {
                    var _elements = motion.elements;
                    if (_elements != null)
                    {
                        foreach (var ele in _elements)
                        {
                            // Only the first element matching the number is looked at; the motion
                            // is added if any child is a motioned copy, and the search then stops
                            // either way.
                            if (ele.number != number)
                                continue;

                            foreach (var _obj in motion)
                            {
                                if (_obj.isMotioned())
                                {
                                    motions.Add(motion);
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
            }
            // Recursion into composites happens even after a motion is added, so motions inside
            // motions are collected as well.
            if (obj.isComposite())
            {
                foreach (var _obj in (GbComposite)obj)
                {
                    enumMotion(_obj, motions, isNeesMotioned, number);
                }
            }
        }

        //--------------------------------------------------------------------

        private bool isTurnable(GbObject go)
        {
            // Any descendant entity flagged NoTurn makes the whole subtree unturnable; the object
            // itself is checked after its children.
            if (go.isComposite())
            {
                foreach (GbObject obj in (GbComposite)go)
                    if (!isTurnable(obj))
                        return false;
            }
            GbEntity oe = go as GbEntity;
            if ((oe != null) && ((oe.parametricFlag & (byte)ParametricFlag.NoTurn) != 0))
                return false;
            return true;
        }
        private GbMotioned getMotioned()
        {
            GbMotioned g = new GbMotioned();
            // The new group is added to this motion's children before properties are copied from
            // this motion into it.
            this.add(g);
            copyToProperty(g);
            return g;
        }
        private void restore()
        {
            // Walks the children from last to first and takes prev before disposing, so the walk
            // can go on after a GbMotioned child is disposed.
            GbObject obj = last();
            while (obj != null)
            {
                GbObject prev = obj.prev();
                obj.isVisible = true;
                GbMotion m = obj as GbMotion;
                if (m != null)
                    m.restore();
                else
                {
                    GbMotioned md = obj as GbMotioned;
                    if (md != null)
                        md.Dispose();
                }
                obj = prev;
            }
        }
    }
}

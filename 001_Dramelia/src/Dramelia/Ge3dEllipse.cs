/*
 * Models a 3D elliptical curve or arc: a frame matrix (center t, axes u, v, normal w), two radii,
 * a start angle and a signed sweep, plus a flag saying whether an arc is closed through its
 * center. Points come from the parametric form t + u·xRadius·cos(a) + v·yRadius·sin(a).
 * Tessellation, snapping, grips, conversion to 2D or Ellano curves and screen drawing all build on
 * that form. Most of them first take the frame through the optional skin matrix, conjugated by the
 * block matrix, and some then through the joint matrix. The frame is a shared reference object, so
 * code that must not alter the ellipse clones it before calling product on it. Defining DEBUG here
 * keeps the Debug.Assert call in FromEllano compiled into every build.
 */
#define DEBUG

using Dramelia.Ellano;
using Dramelia.StPL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Dramelia
{
    /// <summary>
    /// 3 维椭圆
    /// </summary>
    public class Ge3dEllipse : Ge3dCurve
    {
        #region Members

        /// <summary>
        /// Arc style passed to gc.displayArc by miniArcDisplay for a periodic (full) ellipse.
        /// </summary>
        private const int ArcStyleFull = 0;

        /// <summary>
        /// Arc style for an arc that is not closed: only the curved part is outlined.
        /// </summary>
        private const int ArcStyleOpen = 1;

        /// <summary>
        /// Arc style for an arc closed through its center; it is also used to fill an open arc
        /// before its outline is drawn.
        /// </summary>
        private const int ArcStyleClosed = 2;

        /// <summary>
        /// Parameter angle of the first point in radians, measured from the u axis. Because x =
        /// xRadius·cos and y = yRadius·sin, this is the eccentric angle, not the polar angle,
        /// whenever the radii differ.
        /// </summary>
        private double m_start;

        /// <summary>
        /// Signed sweep in radians added to m_start. A negative value runs the arc the other way,
        /// and a magnitude of 2π or more makes the curve periodic (see isPeriodic).
        /// </summary>
        private double m_increase;

        /// <summary>
        /// Radius along u; coordinatesAt and expand multiply it by cos of the angle.
        /// </summary>
        private double m_xRadius;

        /// <summary>
        /// Radius along v; coordinatesAt and expand multiply it by sin of the angle.
        /// </summary>
        private double m_yRadius;

        /// <summary>
        /// For a non-periodic arc, true closes it through the center: expand adds the center point
        /// and asEllanoCurve adds a center polyline. For a full ellipse it only picks the flag on
        /// the repeated first vertex in expand.
        /// </summary>
        private bool m_closed;

        /// <summary>
        /// Local frame: t is the center, u and v give the axis directions that the radii scale, and
        /// w is the plane normal. transformBy normalizes u and v so the radii stay true lengths.
        /// </summary>
        private Ge3dMatrix m_position;

        #endregion Members

        #region Methods

        /// <summary>
        /// Typed wrapper over the base Clone.
        /// </summary>
        public Ge3dEllipse CopyCurve()
        {
            return (Ge3dEllipse)Clone();
        }

        /// <summary>
        /// MemberwiseClone copies fields only, so the copy refers to the same m_position matrix
        /// object as this ellipse.
        /// </summary>
        public Ge3dEllipse clone()
        {
            return (Ge3dEllipse)MemberwiseClone();
        }

        /// <summary>
        /// 构造函数1
        /// </summary>
        public Ge3dEllipse(Ge3dMatrix position, double xRadius, double yRadius, double start, double increase, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            // Stores the matrix reference as given, without copying or normalizing it. The caller
            // should keep u and v at unit length, because coordinatesAt scales them directly by
            // the radii.
            this.m_position = position;
            this.m_xRadius = xRadius;
            this.m_yRadius = yRadius;
            this.m_start = start;
            this.m_increase = increase;
            this.m_closed = closed;
        }

        /// <summary>
        /// 构造函数2
        /// </summary>
        public Ge3dEllipse()
        {
            // Default state: identity-constructed frame, zero radii and a full, closed turn.
            // expand and displayOn draw nothing while either radius is below 1E-06.
            this.m_position = new Ge3dMatrix();
            this.m_xRadius = 0.0;
            this.m_yRadius = 0.0;
            this.m_start = 0.0;
            // 2π, so the default curve counts as periodic in isPeriodic.
            this.m_increase = 6.283185307179586;
            this.m_closed = true;
        }

        /// <summary>
        /// 以起始角和终止角构造椭圆
        /// </summary>
        public static Ge3dEllipse StartEnd(Ge3dMatrix position, double xRadius, double yRadius, double start, double end, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            // Adds 2π until the sweep is no longer negative, so the resulting increase always runs
            // counter-clockwise from start. Example: start 5, end 1 gives -4, then 2.283. Equal
            // angles give a sweep of 0, not a full turn.
            double increase = end - start;
            if (increase < 0.0)
            {
                do
                {
                    increase += 6.283185307179586;
                }
                while (increase < 0.0);
            }
            return new Ge3dEllipse(position, xRadius, yRadius, start, increase, closed);
        }

        /// <summary>
        /// Builds the ellipse from an Ellano ellipse or circle, which may be trimmed. A 2D curve is
        /// placed in the z = 0 plane with +z as its normal. The y axis is always rebuilt as z × x
        /// from the placement's normal and reference direction.
        /// </summary>
        public static Ge3dEllipse FromEllano(EllanoCurve curve)
        {
            EllanoEllipse ellipse = null;
            EllanoCircle circle = null;
            double start = 0.0;
            double increase = 2 * Math.PI;
            Ellano3dAxis2Placement placement = null;
            Ellano2dAxis2Placement placement2 = null;
            bool closed = false;
            double rx, ry;
            Ge3dPoint pUnitZ;
            Ge3dPoint pUnitY;
            Ge3dPoint pUnitX;
            Ge3dPoint pLocation;
            // A trimmed curve supplies start and increase from its trimming section; an untrimmed
            // one is the full turn (start 0, increase 2π), as in Ge3dCircle.FromEllano.
            if (!curve.isTrimmedCurve())
            {
                if (curve.isEllipse())
                {
                    ellipse = (EllanoEllipse)curve;
                }
                else
                {
                    circle = (EllanoCircle)curve;
                }
            }
            else
            {
                EllanoParameterSection section = ((EllanoTrimmedCurve)curve).trimmingSection;
                start = section.start;
                increase = section.increase;
                if (((EllanoTrimmedCurve)curve).curve.isEllipse())
                {
                    ellipse = (EllanoEllipse)((EllanoTrimmedCurve)curve).curve;
                }
                else
                {
                    circle = (EllanoCircle)((EllanoTrimmedCurve)curve).curve;
                }
            }
            // The radii and the closed flag are reset here before the branch that fills them.
            // closed mirrors the Ellano curve's periodic state, so a trimmed periodic base curve
            // yields closed = true.
            ry = 0.0;
            rx = 0.0;
            closed = false;
            if (ellipse != null)
            {
                rx = ellipse.xRadius;
                ry = ellipse.yRadius;
                closed = ellipse.isPeriodic();
            }
            else if (circle != null)
            {
                // A circle gives equal radii, which makes isCircular true on the result.
                rx = circle.radius;
                ry = circle.radius;
                closed = circle.isPeriodic();
            }
            else
            {
                Debug.Assert(false);
            }
            pLocation = default(Ge3dPoint);
            pUnitX = default(Ge3dPoint);
            pUnitY = default(Ge3dPoint);
            pUnitZ = default(Ge3dPoint);
            // A 2D placement has no axis of its own, so its normal is taken as UnitZ.
            if (curve.is2d())
            {
                if (ellipse != null)
                {
                    placement2 = ((Ellano2dEllipse)ellipse).position;
                }
                else
                {
                    placement2 = ((Ellano2dCircle)circle).position;
                }
                pUnitZ = Ge3dPoint.UnitZ;
                pUnitX.set((EllanoPoint)placement2.refDirection);
                // y = z × x gives a right-handed frame, matching the axis order that asEllanoCurve
                // writes.
                pUnitY = Ge3dPoint.CrossProduct(ref pUnitZ, ref pUnitX);
                pLocation.set((EllanoPoint)placement2.location);
            }
            else
            {
                if (ellipse != null)
                {
                    placement = ((Ellano3dEllipse)ellipse).position;
                }
                else
                {
                    placement = ((Ellano3dCircle)circle).position;
                }
                pUnitZ.set((EllanoPoint)placement.axis);
                pUnitX.set((EllanoPoint)placement.refDirection);
                pUnitY = Ge3dPoint.CrossProduct(ref pUnitZ, ref pUnitX);
                pLocation.set((EllanoPoint)placement.location);
            }
            // FromVector builds the frame from the center and the two in-plane axes; the normal is
            // not passed here.
            Ge3dMatrix position = Ge3dMatrix.FromVector(ref pLocation, ref pUnitX, ref pUnitY);
            return new Ge3dEllipse(position, rx, ry, start, increase, closed);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Identifies this entity as a 3D ellipse to code that switches on geometryType.
        /// </summary>
        public override GeometryType geometryType
        {
            get
            {
                return GeometryType.Ellipse3D;
            }
        }

        /// <summary>
        /// 起始角
        /// </summary>
        public double start
        {
            get
            {
                return this.m_start;
            }
            set
            {
                this.m_start = value;
            }
        }

        /// <summary>
        /// 角度增量
        /// </summary>
        public double increase
        {
            get
            {
                return this.m_increase;
            }
            set
            {
                this.m_increase = value;
            }
        }

        /// <summary>
        /// 终止角
        /// </summary>
        public double end
        {
            get
            {
                // Derived on every read. Example: start 1, increase -0.5 gives end 0.5.
                return this.m_increase + this.m_start;
            }
            set
            {
                // Keeps the start and stores the signed difference with no wrapping, unlike
                // StartEnd. Setting end 0.5 with start 1 leaves the increase at -0.5.
                this.m_increase = value - this.m_start;
            }
        }

        /// <summary>
        /// 是否闭合
        /// </summary>
        public override bool closed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_closed;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_closed = value;
            }
        }

        /// <summary>
        /// X方向半径
        /// </summary>
        public double xRadius
        {
            get
            {
                return this.m_xRadius;
            }
            set
            {
                this.m_xRadius = value;
            }
        }

        /// <summary>
        /// Y方向半径
        /// </summary>
        public double yRadius
        {
            get
            {
                return this.m_yRadius;
            }
            set
            {
                this.m_yRadius = value;
            }
        }

        /// <summary>
        /// 起始点
        /// </summary>
        public override Ge3dPoint startPoint
        {
            get
            {
                // The parameter t in coordinatesAt is measured from m_start, so 0 is the first
                // point of the arc.
                return this.coordinatesAt(0.0);
            }
            // Converts the world point to a local angle with GeFunction.LocalAngle, then lets
            // GeFunction.SetArcEnd update m_start and m_increase by reference. The final argument
            // is false here and true in the endPoint setter.
            set { GeFunction.SetArcEnd(ref this.m_start, ref this.m_increase, GeFunction.LocalAngle(this.m_position, value, this.m_xRadius, this.m_yRadius), false); }
        }

        /// <summary>
        /// 终止点
        /// </summary>
        public override Ge3dPoint endPoint
        {
            get
            {
                // t = m_increase reaches the last point, which lies before m_start when the sweep
                // is negative.
                return this.coordinatesAt(this.m_increase);
            }
            set { GeFunction.SetArcEnd(ref this.m_start, ref this.m_increase, GeFunction.LocalAngle(this.m_position, value, this.m_xRadius, this.m_yRadius), true); }
        }

        /// <summary>
        /// 中点
        /// </summary>
        public override Ge3dPoint middlePoint
        {
            get
            {
                // Half the signed sweep, so the midpoint follows the arc's direction. Example:
                // start 0, increase -π/2 gives the point at angle -π/4.
                return this.coordinatesAt(this.m_increase * 0.5);
            }
        }

        /// <summary>
        /// 中心坐标
        /// </summary>
        public Ge3dPoint location
        {
            get
            {
                // The center is the translation part of the frame matrix.
                return this.m_position.t;
            }
            set
            {
                // Writes straight into the frame; only the center moves and the orientation and
                // radii are kept.
                this.m_position.t = value;
            }
        }

        /// <summary>
        /// x轴向量
        /// </summary>
        public Ge3dPoint xVector
        {
            get
            {
                return this.m_position.u;
            }
            set
            {
                // Stores the vector as given. The caller must keep u unit length and consistent
                // with v and w, because coordinatesAt scales it directly.
                this.m_position.u = value;
            }
        }

        /// <summary>
        /// y轴向量
        /// </summary>
        public Ge3dPoint yVector
        {
            get
            {
                return this.m_position.v;
            }
            set
            {
                // Stored unchanged, like xVector; coordinatesAt scales this axis by yRadius.
                this.m_position.v = value;
            }
        }

        /// <summary>
        /// z轴向量
        /// </summary>
        public Ge3dPoint zVector
        {
            get
            {
                return this.m_position.w;
            }
            set
            {
                // The normal is not used by coordinatesAt, but as2dCurve, displayOn and the
                // mini-arc path read it to decide orientation.
                this.m_position.w = value;
            }
        }

        /// <summary>
        /// 确定椭圆位置的矩阵
        /// </summary>
        public Ge3dMatrix position
        {
            get
            {
                // Returns the live matrix object, so callers that change it change this ellipse.
                return this.m_position;
            }
            set
            {
                this.m_position = value;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Example: start π/2, t 0, radii 3 and 2 give local (0, 2), so the result is t + 2·v. The
        /// sum is expanded by component to avoid building temporary points.
        /// </summary>
        public override Ge3dPoint coordinatesAt(double t)
        {
            Ge3dMatrix matrix = this.m_position;
            double angle = this.m_start + t;
            double x = this.m_xRadius * Math.Cos(angle);
            double y = this.m_yRadius * Math.Sin(angle);
            Ge3dPoint point = new Ge3dPoint((matrix.u.x * x + matrix.t.x) + (matrix.v.x * y), (matrix.u.y * x + matrix.t.y) + (matrix.v.y * y), (matrix.u.z * x + matrix.t.z) + (matrix.v.z * y));
            return point;
        }

        public override Ge3dMatrix localToWorldMatrix()
        {
            // Returns m_position itself, not a copy.
            return this.m_position;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isEllipse()
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isConic()
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool isPeriodic()
        {
            // Clamps the magnitude of the sweep to 2π and reports true only when it reaches 2π.
            // For example, -7 and 2π are periodic, while 3π/2 and 0 are not.
            double increase = this.m_increase;
            double sweep;
            if (increase > 0.0)
            {
                sweep = increase < 6.283185307179586 ? increase : 6.283185307179586;
            }
            else
            {
                sweep = increase > -6.283185307179586 ? -increase : 6.283185307179586;
            }
            return !(sweep < 6.283185307179586);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool isCircular()
        {
            // Absolute tolerance of 1E-06 between the radii, independent of their size.
            return Math.Abs(this.m_xRadius - this.m_yRadius) < 1E-06;
        }

        /// <summary>
        /// Called on a shallow copy, this replaces the matrix reference with a clone of the matrix.
        /// Without it, changes to the copy's frame would show up in the source.
        /// </summary>
        public override StObject postCopy()
        {
            base.postCopy();
            if (this.m_position != null)
            {
                Ge3dMatrix matrix = (Ge3dMatrix)this.m_position.Clone();
                this.m_position = matrix;
            }
            return this;
        }

        /// <summary>
        /// Maps the frame by m while keeping each radius equal to the world length of its
        /// transformed axis. A uniform scale of 2 therefore turns radii 3 and 2 into 6 and 4.
        /// </summary>
        public override void transformBy(Ge3dMatrix m)
        {
            // The axis end points are taken in world space before the frame changes, because
            // afterwards the old frame could no longer place them.
            Ge3dPoint xPoint = new Ge3dPoint(this.m_xRadius, 0.0, 0.0);
            Ge3dPoint yPoint = new Ge3dPoint(0.0, this.m_yRadius, 0.0);
            xPoint.transformBy(this.m_position);
            yPoint.transformBy(this.m_position);
            this.m_position.product(m);
            // u and v are normalized after the product so any scale in m ends up in the radii, not
            // in the axes.
            this.m_position.u.normalize();
            this.m_position.v.normalize();
            Ge3dMatrix matrix = this.m_position;
            // The normal is rebuilt from the new u and v so it stays perpendicular to the plane
            // even under shear or mirroring.
            Ge3dPoint point = Ge3dPoint.CrossProduct(ref matrix.u, ref matrix.v);
            this.m_position.w.set(ref point);
            this.m_position.w.normalize();
            xPoint.transformBy(m);
            yPoint.transformBy(m);
            // The center t has already been transformed, so these distances measure the new radii.
            this.m_xRadius = xPoint.distance(ref this.m_position.t);
            this.m_yRadius = yPoint.distance(ref this.m_position.t);
        }

        /// <summary>
        /// Same steps as the 3D overload, but the normal is only normalized, not rebuilt from u and
        /// v.
        /// </summary>
        public override void transformBy(Ge2dMatrix m)
        {
            Ge3dPoint xPoint = new Ge3dPoint(this.m_xRadius, 0.0, 0.0);
            Ge3dPoint yPoint = new Ge3dPoint(0.0, this.m_yRadius, 0.0);
            xPoint.transformBy(this.m_position);
            yPoint.transformBy(this.m_position);
            this.m_position.product(m);
            this.m_position.u.normalize();
            this.m_position.v.normalize();
            this.m_position.w.normalize();
            xPoint.transformBy(m);
            yPoint.transformBy(m);
            this.m_xRadius = xPoint.distance(ref this.m_position.t);
            this.m_yRadius = yPoint.distance(ref this.m_position.t);
        }

        /// <summary>
        /// Returns a clone whose frame carries the skin. The skin matrix is expressed in block
        /// space by wrapping it as blockᵀ · skin · block, with the block's transposed copy serving
        /// as its inverse. Without a skin, the clone is returned as is.
        /// </summary>
        public override GeEntity applySkin()
        {
            Ge3dEllipse ellipse = (Ge3dEllipse)Clone();
            Ge3dMatrix blockMatrix = this.getBlockMatrix();
            Ge3dMatrix blockInverse = null;
            if (blockMatrix != null)
            {
                blockInverse = blockMatrix.transposedCopy();
            }
            Ge3dMatrix skinMatrix = this.getSkinMatrix(0);
            if (skinMatrix != null)
            {
                if (blockMatrix != null)
                {
                    skinMatrix = (blockInverse * skinMatrix) * blockMatrix;
                }
                ellipse.m_position.product(skinMatrix);
            }
            return ellipse;
        }

        /// <summary>
        /// Mirror of applySkin: the same conjugated skin matrix is transposed before it is applied,
        /// which undoes applySkin when the transpose inverts that matrix.
        /// </summary>
        public override GeEntity unapplySkin()
        {
            Ge3dEllipse ellipse = (Ge3dEllipse)Clone();
            Ge3dMatrix blockMatrix = this.getBlockMatrix();
            Ge3dMatrix blockInverse = null;
            if (blockMatrix != null)
            {
                blockInverse = blockMatrix.transposedCopy();
            }
            Ge3dMatrix skinMatrix = this.getSkinMatrix(0);
            if (skinMatrix != null)
            {
                if (blockMatrix != null)
                {
                    skinMatrix = (blockInverse * skinMatrix) * blockMatrix;
                }
                skinMatrix.transpose();
                ellipse.m_position.product(skinMatrix);
            }
            return ellipse;
        }

        /// <summary>
        /// Tessellates the curve into buffer from local points that are mapped to world space at
        /// the end. startIndex 0 clears the buffer first, so a later call can append after the
        /// vertices already there. It returns with no vertices when either radius is near zero.
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            if (Math.Abs(this.m_xRadius) < 1E-06 || Math.Abs(this.m_yRadius) < 1E-06)
            {
                return;
            }
            // Both global locks are taken in this order for the whole tessellation, so buffer and
            // shared objects are not changed meanwhile.
            using (new Lock(StObject.GlobalLocker))
            using (new Lock(StObject.GlobalLocker2))
            {
                // Without a skin the live frame is only read. With a skin a clone is changed
                // instead, so m_position is never modified.
                Ge3dMatrix position = this.m_position;
                Ge3dMatrix blockMatrix = this.getBlockMatrix();
                Ge3dMatrix blockInverse = null;
                if (blockMatrix != null)
                {
                    blockInverse = blockMatrix.transposedCopy();
                }
                Ge3dMatrix skinMatrix = this.getSkinMatrix(0);
                if (skinMatrix != null)
                {
                    if (blockMatrix != null)
                    {
                        skinMatrix = (blockInverse * skinMatrix) * blockMatrix;
                    }
                    position = (Ge3dMatrix)this.m_position.Clone();
                    position.product(skinMatrix);
                }
                if (startIndex == 0)
                {
                    buffer.initialize();
                }
                bool periodic = this.isPeriodic();
                double sweep = Math.Abs(this.m_increase);
                // The system variable gives the segment count for a full turn. An arc gets its
                // share: 72 segments and a sweep of π give 36. Very short arcs are raised to 2
                // below.
                int segments = GbSystemVariable.GetInt32(8205);
                if (!periodic)
                {
                    segments = (int)(segments * sweep / 6.283185307179586);
                }
                if (segments < 2)
                {
                    segments = 2;
                }
                double step = sweep / segments;
                double cosStep = Math.Cos(step);
                double sinStep = Math.Sin(step);
                int first = buffer.count;
                // For a negative sweep the ends are swapped, so generation always runs forward by
                // |increase| from the lower angle. The vertex order is reversed afterwards.
                double startAngle = this.m_start;
                double endAngle = this.m_increase + this.m_start;
                if (this.m_increase < 0.0)
                {
                    double swap = startAngle;
                    startAngle = endAngle;
                    endAngle = swap;
                }
                double cos = Math.Cos(startAngle);
                double sin = Math.Sin(startAngle);
                Ge3dPoint point = Ge3dPoint.Zero;
                point.x = this.m_xRadius * cos;
                point.y = this.m_yRadius * sin;
                buffer.addPoint(ref point, VertexType.Base);
                for (int i = 1; i < segments; i++)
                {
                    // Rotates (cos, sin) by one step with the angle-addition formulas instead of
                    // calling Math.Cos and Math.Sin for every vertex. Rounding can drift a little
                    // over many steps.
                    double nextCos = (cos * cosStep) - (sin * sinStep);
                    sin = (cos * sinStep) + (sin * cosStep);
                    cos = nextCos;
                    point.x = this.m_xRadius * cos;
                    point.y = this.m_yRadius * sin;
                    buffer.addPoint(ref point, VertexType.Base);
                }
                // A full turn yields segments vertices, and the loop closes by repeating the first
                // one. With 4 segments that is 5 vertices in all.
                if (periodic)
                {
                    if (this.m_increase < 0.0)
                    {
                        // Reverses only this call's vertices, from first to the end, together with
                        // their flags, so a negative sweep keeps its direction.
                        for (int low = first, high = buffer.count - 1; low < high; low++, high--)
                        {
                            Ge3dPoint vertex = buffer.vertices[low];
                            buffer.vertices[low] = buffer.vertices[high];
                            buffer.vertices[high] = vertex;
                            VertexType flag = buffer.flags[low];
                            buffer.flags[low] = buffer.flags[high];
                            buffer.flags[high] = flag;
                        }
                    }
                    // The repeated vertex is flagged ArcStart when the curve is closed and Normal
                    // otherwise.
                    Ge3dPoint firstPoint = buffer.vertices[first];
                    if (this.closed)
                    {
                        buffer.addPoint(ref firstPoint, VertexType.ArcStart);
                    }
                    else
                    {
                        buffer.addPoint(ref firstPoint, VertexType.Normal);
                    }
                }
                else
                {
                    // The exact end angle is added here instead of being left to the recurrence,
                    // so the last vertex lands on the true end point.
                    point.x = this.m_xRadius * Math.Cos(endAngle);
                    point.y = this.m_yRadius * Math.Sin(endAngle);
                    buffer.addPoint(ref point, VertexType.Normal);
                    if (this.m_increase < 0.0)
                    {
                        // The reversal runs before the center is added, so the center-closing edge
                        // goes from the arc's true end back to its start.
                        for (int low = first, high = buffer.count - 1; low < high; low++, high--)
                        {
                            Ge3dPoint vertex = buffer.vertices[low];
                            buffer.vertices[low] = buffer.vertices[high];
                            buffer.vertices[high] = vertex;
                            VertexType flag = buffer.flags[low];
                            buffer.flags[low] = buffer.flags[high];
                            buffer.flags[high] = flag;
                        }
                    }
                    if (this.closed)
                    {
                        // Local origin is the ellipse center; it is mapped to world space with the
                        // other vertices below.
                        Ge3dPoint center = Ge3dPoint.Zero;
                        buffer.addPoint(ref center, VertexType.Normal);
                        Ge3dPoint firstPoint = buffer.vertices[first];
                        buffer.addPoint(ref firstPoint, VertexType.ArcStart);
                    }
                }
                // Moves all vertices added by this call from local to world space with the
                // possibly skinned frame.
                for (int i = first; i < buffer.count; i++)
                {
                    buffer.vertices[i].transformBy(position);
                }
            }
        }

        /// <summary>
        /// Returns the points at local angles 0, π/2, π and 3π/2, which are the ends of both axes,
        /// in world space. They are computed for the whole ellipse even when this is an arc.
        /// </summary>
        public Ge3dPoint[] getQuadrant()
        {
            // Ge3dPoint is a struct, so every element starts at zero and only one coordinate needs
            // setting.
            Ge3dPoint[] pointArray = new Ge3dPoint[4];
            pointArray[0].x = this.m_xRadius;
            pointArray[1].y = this.m_yRadius;
            pointArray[2].x = -this.m_xRadius;
            pointArray[3].y = -this.m_yRadius;
            Ge3dMatrix matrix = this.localToWorldMatrix();
            pointArray[0].transformBy(matrix);
            pointArray[1].transformBy(matrix);
            pointArray[2].transformBy(matrix);
            pointArray[3].transformBy(matrix);
            return pointArray;
        }

        /// <summary>
        /// Snaps to the centre, then to the quadrant points that lie on the ellipse or arc, each
        /// when its bit is set in ObjectSnap, before the curve's other snaps.
        /// </summary>
        public override bool oSnap(GbView view, Point point, ref Ge3dPoint snapPoint)
        {
            // Snaps against a skinned copy so the centre and quadrants match what is drawn.
            // Whether the curve is periodic decides which quadrant points count as lying on it.
            Ge3dEllipse ellipse = (Ge3dEllipse)this.applySkin();
            return GbGraphicsWork.oSnapCenterQuadrant(view, point, ref snapPoint, ellipse, ellipse.isPeriodic(), ellipse.location, ellipse.getQuadrant(), this.getJointMatrix(view.projection))
                || base.oSnap(view, point, ref snapPoint);
        }

        /// <summary>
        /// Flattens the ellipse to 2D with the skinned frame but this ellipse's own angles and
        /// radii.
        /// </summary>
        public override Ge2dCurve as2dCurve()
        {
            GeEntity entity = this.applySkin();
            double start = this.m_start;
            double increase = this.m_increase;
            Ge3dMatrix position = ((Ge3dEllipse)entity).m_position;
            // When the normal points toward -z, the plane is seen from behind in 2D and angles run
            // the other way. Both angles are negated: start π/4 and increase π/2 become -π/4 and
            // -π/2.
            if (position.w.z < 0.0)
            {
                start = -start;
                increase = -increase;
            }
            return new Ge2dEllipse(new Ge2dMatrix(position), this.m_xRadius, this.m_yRadius, start, increase, this.m_closed);
        }

        public override Ge3dPolyline asPolyline()
        {
            if (this.isEllipse())
            {
                return base.asPolyline();
            }
            VertexType[] types;
            Ge3dPoint[] pointArray;
            Ge3dEllipse ellipse = (Ge3dEllipse)this.applySkin();
            if (this.isPeriodic())
            {
                pointArray = ellipse.getQuadrant();
                types = new VertexType[4];
                types[0] = VertexType.Normal;
                types[1] = VertexType.Fillet;
                types[2] = VertexType.Normal;
                types[3] = VertexType.Fillet;
            }
            else if (this.closed)
            {
                pointArray = new Ge3dPoint[4];
                pointArray[0] = ellipse.startPoint;
                pointArray[1] = ellipse.middlePoint;
                pointArray[2] = ellipse.endPoint;
                pointArray[3] = ellipse.m_position.t;
                types = new VertexType[4];
                types[0] = VertexType.Normal;
                types[1] = VertexType.Fillet;
                types[2] = VertexType.Normal;
                types[3] = VertexType.Normal;
            }
            else
            {
                pointArray = new Ge3dPoint[3];
                pointArray[0] = ellipse.startPoint;
                pointArray[1] = ellipse.middlePoint;
                pointArray[2] = ellipse.endPoint;
                types = new VertexType[3];
                types[0] = VertexType.Normal;
                types[1] = VertexType.Fillet;
                types[2] = VertexType.Normal;
            }
            return new Ge3dPolyline(pointArray, types, this.closed);
        }

        /// <summary>
        /// Returns count + 1 world points along the skinned curve in the direction of the sweep.
        /// </summary>
        public override Ge3dPoint[] asLineSegments(double tol)
        {
            Ge3dEllipse ellipse = (Ge3dEllipse)this.applySkin();
            double startAngle = this.m_start;
            double increase = this.m_increase;
            double sweep;
            if (increase > 0.0)
            {
                sweep = increase < 6.283185307179586 ? increase : 6.283185307179586;
            }
            else
            {
                // For a negative sweep the start angle moves back by the sweep, so the points are
                // generated forward from start - sweep to start and reversed at the end.
                sweep = increase > -6.283185307179586 ? -increase : 6.283185307179586;
                startAngle -= sweep;
            }
            // Without a usable tolerance, or when the tolerance is at least xRadius, 36 segments
            // are used, before the cap below.
            int count = 36;
            if (Math.Abs(tol) > 1E-06)
            {
                double radius = this.m_xRadius;
                if (tol < radius)
                {
                    // Each chord spans 2·acos((r - tol)/r), the widest angle whose chord stays
                    // within tol of a circle of radius r. Only xRadius is used. Example: r 10, tol
                    // 0.1 gives 0.2831 rad per chord, and a full turn gives (int)22.19 + 1 = 23.
                    count = ((int)(sweep / (Math.Acos((radius - tol) / radius) * 2.0))) + 1;
                }
            }
            // The cap follows the same rule as expand: the system segment count, scaled by
            // sweep/2π for arcs and at least 2.
            int maxCount = GbSystemVariable.GetInt32(8205);
            if (!this.isPeriodic())
            {
                maxCount = (int)(maxCount * Math.Abs(this.m_increase) / 6.283185307179586);
            }
            if (maxCount < 2)
            {
                maxCount = 2;
            }
            if (count > maxCount)
            {
                count = maxCount;
            }
            double step = sweep / count;
            Ge3dPoint[] pointArray = new Ge3dPoint[count + 1];
            // Uses the skinned frame but this ellipse's own radii and angles.
            Ge3dMatrix matrix = ellipse.m_position;
            for (int i = 0; i < pointArray.Length; i++)
            {
                double angle = (i * step) + startAngle;
                double x = this.m_xRadius * Math.Cos(angle);
                double y = this.m_yRadius * Math.Sin(angle);
                pointArray[i].x = (matrix.u.x * x) + matrix.t.x + (matrix.v.x * y);
                pointArray[i].y = (matrix.u.y * x) + matrix.t.y + (matrix.v.y * y);
                pointArray[i].z = (matrix.u.z * x) + matrix.t.z + (matrix.v.z * y);
            }
            if (this.m_increase < 0.0)
            {
                Array.Reverse(pointArray);
            }
            return pointArray;
        }

        /// <summary>
        /// Converts to an Ellano curve with the skinned frame. Equal radii give a circle and
        /// unequal ones an ellipse. A full turn stays untrimmed, an arc is trimmed by start and
        /// increase, and a closed arc becomes a closed composite curve.
        /// </summary>
        public override EllanoCurve asEllanoCurve()
        {
            Ge3dEllipse ellipse = (Ge3dEllipse)this.applySkin();
            EllanoCurve baseCurve;
            // The placement takes the center, the normal w and the x direction u. FromEllano reads
            // these back as location, axis and refDirection.
            Ellano3dAxis2Placement position = new Ellano3dAxis2Placement((Ellano3dPoint)ellipse.m_position.t, (Ellano3dPoint)ellipse.m_position.w, (Ellano3dPoint)ellipse.m_position.u);
            double xRadius = this.m_xRadius;
            double yRadius = this.m_yRadius;
            if (Math.Abs(xRadius - yRadius) < 1E-06)
            {
                baseCurve = new Ellano3dCircle(position, xRadius);
            }
            else
            {
                baseCurve = new Ellano3dEllipse(position, xRadius, yRadius);
            }
            if (this.isPeriodic())
            {
                return baseCurve;
            }
            Ellano3dTrimmedCurve arc = Ellano3dTrimmedCurve.StartIncrease(baseCurve, this.m_start, this.m_increase);
            if (!this.m_closed)
            {
                return arc;
            }
            // The closing path runs end → center → start, so it joins the arc's end back to its
            // start.
            List<EllanoPoint> pnts = new List<EllanoPoint>(3);
            pnts.Add((EllanoPoint)ellipse.endPoint);
            pnts.Add((EllanoPoint)ellipse.m_position.t);
            pnts.Add((EllanoPoint)ellipse.startPoint);
            // The polyline has two segments, so trimming it over parameters 0 to 2 keeps both of
            // them.
            Ellano3dTrimmedCurve curve = Ellano3dTrimmedCurve.StartIncrease(new Ellano3dPolyline(pnts, false), 0.0, 2.0);
            List<EllanoTrimmedCurve> seg = new List<EllanoTrimmedCurve>(2);
            seg.Add((EllanoTrimmedCurve)arc);
            seg.Add((EllanoTrimmedCurve)curve);
            return new Ellano3dCompositeCurve(seg, true);
        }

        /// <summary>
        /// A circular arc gets three grips at its start, middle and end. Any other curve gets one
        /// grip at its center. Grips are returned with skin and then joint applied, the inverse of
        /// the order setGripPoints undoes them in.
        /// </summary>
        public override Ge3dPoint[] getGripPoints()
        {
            Ge3dPoint[] pointArray;
            if (!this.isPeriodic() && this.isCircular())
            {
                pointArray = new Ge3dPoint[3];
                pointArray[0] = this.startPoint;
                pointArray[1] = this.middlePoint;
                pointArray[2] = this.endPoint;
            }
            else
            {
                pointArray = new Ge3dPoint[1];
                pointArray[0] = this.m_position.t;
            }
            // The skin matrix is conjugated by the block matrix exactly as in applySkin, so grips
            // match the drawn shape.
            Ge3dMatrix blockMatrix = this.getBlockMatrix();
            Ge3dMatrix blockInverse = null;
            if (blockMatrix != null)
            {
                blockInverse = blockMatrix.transposedCopy();
            }
            Ge3dMatrix skinMatrix = this.getSkinMatrix(0);
            if (skinMatrix != null)
            {
                if (blockMatrix != null)
                {
                    skinMatrix = (blockInverse * skinMatrix) * blockMatrix;
                }
                for (int i = 0; i < pointArray.Length; i++)
                {
                    skinMatrix.applyToPoint(ref pointArray[i]);
                }
            }
            Ge3dMatrix jointMatrix = this.getJointMatrix(null);
            if (jointMatrix != null)
            {
                for (int i = 0; i < pointArray.Length; i++)
                {
                    jointMatrix.applyToPoint(ref pointArray[i]);
                }
            }
            return pointArray;
        }

        /// <summary>
        /// Takes the points back from joint space, then from skin space, which reverses
        /// getGripPoints. It then rebuilds the ellipse from them. points must come in the order
        /// getGripPoints produced: three for a circular arc and at least one otherwise.
        /// </summary>
        public override void setGripPoints(Ge3dPoint[] points, int[] flags)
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
            Ge3dMatrix blockMatrix = this.getBlockMatrix();
            Ge3dMatrix blockInverse = null;
            if (blockMatrix != null)
            {
                blockInverse = blockMatrix.transposedCopy();
            }
            Ge3dMatrix skinMatrix = this.getSkinMatrix(0);
            if (skinMatrix != null)
            {
                if (blockMatrix != null)
                {
                    skinMatrix = (blockInverse * skinMatrix) * blockMatrix;
                }
                skinMatrix.transpose();
                for (int i = 0; i < points.Length; i++)
                {
                    skinMatrix.applyToPoint(ref points[i]);
                }
            }
            // The same test as in getGripPoints decides how many grips are read back.
            if (!this.isPeriodic() && this.isCircular())
            {
                // Fits a circular arc through start, middle and end. If the fit returns null or
                // does not yield a circle, the ellipse is left unchanged.
                Ellano3dTrimmedCurve curve = Ellano3dTrimmedCurve.FromArc3p((Ellano3dPoint)points[0], (Ellano3dPoint)points[1], (Ellano3dPoint)points[2]);
                if (curve != null)
                {
                    Ellano3dCircle circle = curve.curve as Ellano3dCircle;
                    if (circle != null)
                    {
                        this.m_xRadius = circle.radius;
                        this.m_yRadius = circle.radius;
                        Ellano3dAxis2Placement placement = circle.position;
                        Ge3dPoint axis = new Ge3dPoint((EllanoPoint)placement.axis);
                        Ge3dPoint xAxis = new Ge3dPoint((EllanoPoint)placement.refDirection);
                        // The frame is rebuilt as in FromEllano, with y = axis × refDirection.
                        Ge3dPoint yAxis = Ge3dPoint.CrossProduct(ref axis, ref xAxis);
                        Ge3dPoint center = new Ge3dPoint((EllanoPoint)placement.location);
                        Ge3dMatrix matrix = Ge3dMatrix.FromVector(ref center, ref xAxis, ref yAxis);
                        EllanoParameterSection section = curve.trimmingSection;
                        this.m_position = matrix;
                        this.m_start = section.start;
                        this.m_increase = section.increase;
                    }
                }
            }
            else
            {
                // A single grip only moves the center, keeping radii, angles and orientation.
                this.m_position.t = points[0];
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            // Edits the ellipse through its parametric rectangle in local space. Each rectangle
            // point is handed to param in world space, then the result is mapped back. A false
            // return from getParametricRect or param ends the method before any field is copied
            // into this ellipse.
            Ge3dMatrix localToWorld = this.localToWorldMatrix();
            // The transposed frame is used to map world points into the local frame.
            Ge3dMatrix worldToLocal = localToWorld.transposedCopy();
            Ge3dEllipse ellipse = (Ge3dEllipse)this.Clone();
            // Works on a clone, so the fields of this ellipse are only replaced after every point
            // has been accepted.
            ellipse.transformBy(worldToLocal);
            Ge2dCurve curve = ellipse.as2dCurve();
            int rectType = 0;
            // rectType selects the layout that setParametricRect interprets; a negative value
            // means the rectangle is not available.
            Ge2dPoint[] parametricRect = ((Ge2dEllipse)curve).getParametricRect(ref rectType);
            if (rectType < 0)
            {
                return false;
            }
            Ge3dPoint[] pointArray = new Ge3dPoint[parametricRect.Length];
            for (int i = 0; i < parametricRect.Length; i++)
            {
                pointArray[i] = (Ge3dPoint)parametricRect[i];
                pointArray[i].transformBy(localToWorld);
                if (!param.parametricPoint(ref pointArray[i]))
                {
                    return false;
                }
                pointArray[i].transformBy(worldToLocal);
            }
            ellipse.setParametricRect(rectType, pointArray);
            ellipse.transformBy(localToWorld);
            Ge3dMatrix matrix = ellipse.m_position;
            double angle = matrix.u.innerAngle(ref matrix.v);
            // If the edit left u and v more than Tolerance2.ATol away from a right angle, v is
            // rebuilt from u and w. It is negated when the rebuilt axis points more than 90° away
            // from the old one, so the ellipse keeps its side.
            if (Math.Abs(1.5707963267948966 - angle) > Tolerance2.ATol)
            {
                Ge3dPoint oldYAxis = matrix.v;
                Ge3dPoint newYAxis = Ge3dPoint.CrossProduct(ref matrix.u, ref matrix.w);
                ellipse.m_position.v.set(ref newYAxis);
                if (ellipse.m_position.v.innerAngle(ref oldYAxis) > 1.5707963267948966)
                {
                    ellipse.m_position.v.negate();
                }
            }
            this.m_start = ellipse.m_start;
            this.m_increase = ellipse.m_increase;
            this.m_xRadius = ellipse.m_xRadius;
            this.m_yRadius = ellipse.m_yRadius;
            this.m_position = ellipse.m_position;
            return true;
        }

        /// <summary>
        /// Moves only the center's z; the orientation and radii are kept.
        /// </summary>
        public override void setZ(double z)
        {
            this.m_position.t.z = z;
        }

        public override void reversed([MarshalAs(UnmanagedType.U1)] bool withSkins)
        {
            // Swaps the direction of travel over the same arc: the start moves to the old end and
            // the sweep changes sign. Example: start 0.5, increase 1 gives start 1.5, increase -1.
            double increase = this.m_increase;
            bool wasNegative = increase < 0.0;
            this.m_start += increase;
            this.m_increase = -increase;
            if (wasNegative == (this.m_increase < 0.0))
            {
                this.m_position.u.negate();
                this.m_position.v.normalize();
                Ge3dMatrix matrix = this.m_position;
                Ge3dPoint point = Ge3dPoint.CrossProduct(ref matrix.u, ref matrix.v);
                this.m_position.w = point;
            }
        }

        /// <summary>
        /// Format version 0. Fields are written in the order start, increase, xRadius, yRadius,
        /// closed, matrix, and readFrom must read them back in the same order.
        /// </summary>
        public override void writeTo(BinaryWriter writer)
        {
            StObject.WriteVersionNumber(writer, 0);
            writer.Write(this.m_start);
            writer.Write(this.m_increase);
            writer.Write(this.m_xRadius);
            writer.Write(this.m_yRadius);
            writer.Write(this.m_closed);
            this.m_position.writeTo(writer);
        }

        public override void readFrom(BinaryReader reader)
        {
            // The version number is read and not checked; the field layout below matches version 0
            // as written by writeTo.
            StObject.ReadVersionNumber(reader);
            this.m_start = reader.ReadDouble();
            this.m_increase = reader.ReadDouble();
            this.m_xRadius = reader.ReadDouble();
            this.m_yRadius = reader.ReadDouble();
            this.m_closed = reader.ReadBoolean();
            // A fresh matrix is made so a frame loaded from the stream is never shared with
            // another ellipse.
            Ge3dMatrix matrix = new Ge3dMatrix();
            this.m_position = matrix;
            matrix.readFrom(reader);
        }

        public override void writeToSpeed(BinaryWriter writer)
        {
            // The fields are written into a separate memory block, in the same order as writeTo,
            // and then copied to writer as one block. 96 is only the initial capacity, and the
            // stream grows if needed.
            using (MemoryStream stream = new MemoryStream(96))
            using (BinaryWriter blockWriter = new BinaryWriter(stream, StSystem.Encoding))
            {
                blockWriter.Write(this.m_start);
                blockWriter.Write(this.m_increase);
                blockWriter.Write(this.m_xRadius);
                blockWriter.Write(this.m_yRadius);
                blockWriter.Write(this.m_closed);
                this.m_position.writeToSpeed(blockWriter);
                StObject.WriteToBlock(blockWriter, writer);
            }
        }

        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            // Reads the whole block (a 7-bit-encoded byte count, then the bytes) before parsing.
            // The outer reader therefore ends after the block even if the parsing below stops
            // early.
            int count = StObject.Read7BitEncodedInt(reader);
            using (MemoryStream stream = new MemoryStream(reader.ReadBytes(count)))
            using (BinaryReader blockReader = new BinaryReader(stream, StSystem.Encoding))
            {
                // If the block is shorter than expected, reading stops at the first missing value.
                // Fields read before that keep their new values and the rest keep the values they
                // had.
                try
                {
                    this.m_start = blockReader.ReadDouble();
                    this.m_increase = blockReader.ReadDouble();
                    this.m_xRadius = blockReader.ReadDouble();
                    this.m_yRadius = blockReader.ReadDouble();
                    this.m_closed = blockReader.ReadBoolean();
                    Ge3dMatrix matrix = new Ge3dMatrix();
                    this.m_position = matrix;
                    matrix.readFromSpeed(blockReader, model);
                }
                catch (EndOfStreamException)
                {
                }
            }
        }

        /// <summary>
        /// Sets the center and radii from edited rectangle points in local coordinates. From the
        /// arithmetic, points[1] lies along +x from points[0], points[3] along +y from points[0],
        /// and points[2] is opposite points[0]. An unlisted type puts the center on points[0] and
        /// keeps both radii.
        /// </summary>
        public void setParametricRect(int type, Ge3dPoint[] points)
        {
            double bottom, top, right, left;
            Ge3dPoint center = points[0];
            double radiusX = this.m_xRadius;
            double radiusY = this.m_yRadius;
            switch (type)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    // Types 0 to 3 put the center on the rectangle point of that index and take
                    // the radii from the full width and height. Example: points[0] (0,0),
                    // points[1] (3,0), points[3] (0,2), type 0 gives center (0,0), radii 3 and 2.
                    center = points[type];
                    radiusX = points[1].x - points[0].x;
                    radiusY = points[3].y - points[0].y;
                    break;

                case 4:
                    right = points[1].x;
                    left = points[0].x;
                    // Type 4 puts the center at the middle of the bottom edge and halves only the
                    // width. Points (0,0), (4,0) and (0,2) give center (2,0) and radii 2 and 2.
                    center.x = (left + right) * 0.5;
                    bottom = points[0].y;
                    center.y = bottom;
                    radiusX = (right - left) * 0.5;
                    radiusY = points[3].y - bottom;
                    break;

                case 5:
                    right = points[1].x;
                    // Type 5 puts the center at the middle of the right edge and halves only the
                    // height.
                    center.x = right;
                    top = points[3].y;
                    bottom = points[0].y;
                    center.y = (bottom + top) * 0.5;
                    radiusX = right - points[0].x;
                    radiusY = (top - bottom) * 0.5;
                    break;

                case 6:
                    right = points[1].x;
                    left = points[0].x;
                    // Type 6 puts the center at the middle of the top edge and halves only the
                    // width.
                    center.x = (left + right) * 0.5;
                    top = points[3].y;
                    center.y = top;
                    radiusX = (right - left) * 0.5;
                    radiusY = top - points[0].y;
                    break;

                case 7:
                    left = points[0].x;
                    // Type 7 puts the center at the middle of the left edge and halves only the
                    // height.
                    center.x = left;
                    top = points[3].y;
                    bottom = points[0].y;
                    center.y = (bottom + top) * 0.5;
                    radiusX = points[1].x - left;
                    radiusY = (top - bottom) * 0.5;
                    break;

                case 8:
                    left = points[0].x;
                    // Type 8 puts the center at the middle of the diagonal from points[0] to
                    // points[2] and halves both sides. Points (0,0), (4,0), (4,2) and (0,2) give
                    // center (2,1) and radii 2 and 1.
                    center.x = (points[2].x + left) * 0.5;
                    bottom = points[0].y;
                    center.y = (points[2].y + bottom) * 0.5;
                    radiusX = (points[1].x - left) * 0.5;
                    radiusY = (points[3].y - bottom) * 0.5;
                    break;
            }
            // center started as a copy of points[0] and only its x and y are changed in types 4 to
            // 8, so its z comes from that point.
            this.m_position.t = center;
            this.m_xRadius = radiusX;
            this.m_yRadius = radiusY;
        }

        /// <summary>
        /// Draws the curve with the fastest suitable method. Picking and most views use the base
        /// drawing. A circle facing a parallel view with a solid pen is drawn as one native arc. A
        /// curve seen edge-on is drawn as one line.
        /// </summary>
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            if (gc.isPicking)
            {
                base.displayOn(gc, buffer, pen, brush);
                return;
            }
            if (Math.Abs(this.m_xRadius) < 1E-06 || Math.Abs(this.m_yRadius) < 1E-06)
            {
                return;
            }
            GbProjection projection = gc.projection;
            Ge3dPoint center = default(Ge3dPoint);
            Ge3dPoint start = default(Ge3dPoint);
            Ge3dPoint end = default(Ge3dPoint);
            Ge3dPoint origin = default(Ge3dPoint);
            Ge3dPoint corner = default(Ge3dPoint);
            // The native arc path requires a solid pen, a non-perspective view and a circle whose
            // normal is parallel to the view. miniArcDisplayCondition can still refuse it, and
            // then drawing falls through to the general path.
            if (pen.dashStyle == PenStyle.Solid && this.offsetConiccurveMiniCondition(projection))
            {
                this.offsetConiccurveMini(projection, ref start, ref end, ref origin, ref corner, ref center);
                if (this.miniArcDisplayCondition(gc, start, end, origin, corner, center))
                {
                    this.miniArcDisplay(gc, buffer, pen, brush, start, end, origin, corner, center);
                    return;
                }
            }
            // A clone is used because skin and joint are multiplied into this matrix for drawing
            // only.
            Ge3dMatrix position = (Ge3dMatrix)this.m_position.Clone();
            Ge3dMatrix blockMatrix = this.getBlockMatrix();
            Ge3dMatrix blockInverse = null;
            if (blockMatrix != null)
            {
                blockInverse = blockMatrix.transposedCopy();
            }
            Ge3dMatrix skinMatrix = this.getSkinMatrix(0);
            if (skinMatrix != null)
            {
                if (blockMatrix != null)
                {
                    skinMatrix = (blockInverse * skinMatrix) * blockMatrix;
                }
                position.product(skinMatrix);
            }
            Ge3dMatrix jointMatrix = this.getJointMatrix(gc.projection);
            if (jointMatrix != null)
            {
                position.product(jointMatrix);
            }
            Ge3dPoint zVector = position.w;
            Ge3dPoint viewZ = projection.m_vcsInv.w;
            // When isVertical holds between the normal and the view direction, the curve is drawn
            // as a single line across its projected bounding box. ShiftPerspective views skip this
            // and use the base drawing.
            if (zVector.isVertical(ref viewZ))
            {
                ProjectionType type = projection.m_projectionType;
                if (type != ProjectionType.ShiftPerspective)
                {
                    if (type != ProjectionType.Parallel2D)
                    {
                        projection.m_vcs.applyToVector(ref zVector);
                    }
                    // The direction of the normal in view space decides which diagonal of the box
                    // to use. For angles in (0, π/2) or below -π/2, the two y values are exchanged
                    // to take the other diagonal.
                    double angle = Math.Atan2(zVector.y, zVector.x);
                    Ge3dBox extent = new Ge3dBox();
                    ((Ge3dCurve)this).boundingBox(extent, projection);
                    if (extent.isInfinity())
                    {
                        return;
                    }
                    Ge3dPoint lineStart = extent.origin();
                    Ge3dPoint lineEnd = extent.corner();
                    if ((angle < 1.5707963267948966 && angle > 0.0) || angle < -1.5707963267948966)
                    {
                        double swap = lineStart.y;
                        lineStart.y = lineEnd.y;
                        lineEnd.y = swap;
                    }
                    // A clip result of 0 means no part of the line is visible.
                    if (projection.clipping3D(ref lineStart, ref lineEnd, true) == 0)
                    {
                        return;
                    }
                    projection.viewportTransform(ref lineStart);
                    projection.viewportTransform(ref lineEnd);
                    Point endPoint = new Point((int)lineEnd.x, (int)lineEnd.y);
                    Point startPoint = new Point((int)lineStart.x, (int)lineStart.y);
                    gc.displayLine(pen, startPoint, endPoint);
                    return;
                }
            }
            base.displayOn(gc, buffer, pen, brush);
        }

        /// <summary>
        /// Draws the projected circle with gc.displayArc after clipping its box against the view in
        /// x and y. For an open arc that has a fill brush in a 2D parallel view, the filled closed
        /// shape is drawn first without a pen, and the open outline is drawn over it.
        /// </summary>
        private void miniArcDisplay(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush, Ge3dPoint start, Ge3dPoint end, Ge3dPoint origin, Ge3dPoint corner, Ge3dPoint center)
        {
            GbProjection projection = gc.projection;
            Ge3dBox box = Ge3dBox.Origin_corner(ref origin, ref corner);
            Ge3dPoint clipOrigin = (Ge3dPoint)(projection.m_centerClip - projection.m_halfClip);
            Ge3dPoint clipCorner = (Ge3dPoint)(projection.m_centerClip + projection.m_halfClip);
            Ge3dBox clipBox = Ge3dBox.Origin_corner(ref clipOrigin, ref clipCorner);
            // z is cleared on both boxes so only x and y overlap is tested.
            box.p0.z = 0.0;
            box.p1.z = 0.0;
            clipBox.p0.z = 0.0;
            clipBox.p1.z = 0.0;
            if (!box.intersectsOrTouches(clipBox))
            {
                return;
            }
            if (projection.m_projectionType != ProjectionType.Parallel2D && projection.nearClipping(ref origin, ref corner) == 0)
            {
                return;
            }
            projection.viewportTransform(ref start);
            projection.viewportTransform(ref end);
            projection.viewportTransform(ref origin);
            projection.viewportTransform(ref corner);
            // The y values of origin and corner are exchanged after the viewport transform, as in
            // miniArcDisplayCondition, so both methods work with the same screen box.
            double swap = origin.y;
            origin.y = corner.y;
            corner.y = swap;
            // Rounds to pixels by adding 0.5 and truncating. The extra 1E-06 lifts values just
            // below a half, so 3.4999995 becomes 4 as 3.5 does.
            Point startPoint = new Point((int)((start.x + 0.5) + 1E-06), (int)((start.y + 0.5) + 1E-06));
            Point endPoint = new Point((int)((end.x + 0.5) + 1E-06), (int)((end.y + 0.5) + 1E-06));
            Point originPoint = new Point((int)((origin.x + 0.5) + 1E-06), (int)((origin.y + 0.5) + 1E-06));
            Point cornerPoint = new Point((int)((corner.x + 0.5) + 1E-06), (int)((corner.y + 0.5) + 1E-06));
            bool fill = false;
            if (!gc.grayMode && brush != null)
            {
                // Filling needs a brush, no gray mode and a 2D parallel projection.
                fill = projection.m_projectionType == ProjectionType.Parallel2D;
            }
            bool periodic = this.isPeriodic();
            bool isClosed = this.closed;
            if (periodic)
            {
                gc.displayArc(pen, brush, startPoint, endPoint, originPoint, cornerPoint, ArcStyleFull);
            }
            else if (isClosed)
            {
                gc.displayArc(pen, brush, startPoint, endPoint, originPoint, cornerPoint, ArcStyleClosed);
            }
            else
            {
                if (fill)
                {
                    gc.displayArc(null, brush, startPoint, endPoint, originPoint, cornerPoint, ArcStyleClosed);
                }
                gc.displayArc(pen, brush, startPoint, endPoint, originPoint, cornerPoint, ArcStyleOpen);
            }
        }

        /// <summary>
        /// 计算投影后的起点、终点、外包框角点和中心
        /// </summary>
        private void offsetConiccurveMini(GbProjection projection, ref Ge3dPoint start, ref Ge3dPoint end, ref Ge3dPoint origin, ref Ge3dPoint corner, ref Ge3dPoint center)
        {
            // Fills the arc's projected start, end and center, and the corners of a square box
            // around the center sized by the transformed radii. With a near-zero radius it returns
            // at once and leaves all outputs as they were.
            double radiusX = this.m_xRadius;
            double radiusY = this.m_yRadius;
            if (Math.Abs(radiusX) < 1E-06 || Math.Abs(radiusY) < 1E-06)
            {
                return;
            }
            Ge3dMatrix matrix = this.m_position;
            Ge3dMatrix blockMatrix = this.getBlockMatrix();
            Ge3dMatrix blockInverse = null;
            if (blockMatrix != null)
            {
                blockInverse = blockMatrix.transposedCopy();
            }
            Ge3dMatrix skinMatrix = this.getSkinMatrix(0);
            if (skinMatrix != null)
            {
                if (blockMatrix != null)
                {
                    skinMatrix = (blockInverse * skinMatrix) * blockMatrix;
                }
                // The frame is cloned before skin or joint is applied, so m_position is never
                // changed here.
                matrix = (Ge3dMatrix)this.m_position.Clone();
                matrix.product(skinMatrix);
            }
            Ge3dMatrix jointMatrix = this.getJointMatrix(projection);
            if (jointMatrix != null)
            {
                if (skinMatrix == null)
                {
                    matrix = (Ge3dMatrix)this.m_position.Clone();
                }
                matrix.product(jointMatrix);
            }
            start.x = Math.Cos(this.m_start) * radiusX;
            start.y = Math.Sin(this.m_start) * radiusY;
            end.x = Math.Cos(this.m_increase + this.m_start) * radiusX;
            end.y = Math.Sin(this.m_increase + this.m_start) * radiusY;
            Ge3dMatrix local = (Ge3dMatrix)matrix.Clone();
            center = local.t;
            start.transformBy(local);
            end.transformBy(local);
            Ge3dPoint xPoint = new Ge3dPoint(radiusX, 0.0, 0.0);
            Ge3dPoint yPoint = new Ge3dPoint(0.0, radiusY, 0.0);
            xPoint.transformBy(local);
            yPoint.transformBy(local);
            // The radii are measured after the transform, so a scale in skin or joint enlarges the
            // box.
            radiusX = center.distance(ref xPoint);
            radiusY = center.distance(ref yPoint);
            if (projection.m_projectionType != ProjectionType.Parallel2D)
            {
                start.transformBy(projection.m_vcs);
                end.transformBy(projection.m_vcs);
                center.transformBy(projection.m_vcs);
            }
            Ge3dPoint normal = local.w;
            Ge3dPoint viewNormal = projection.m_vcsInv.w;
            bool negativeSweep = this.m_increase < 0.0;
            bool facingAway = normal.innerAngle(ref viewNormal) > Tolerance2.ATol;
            // A negative sweep and a normal turned away from the view each flip the order in which
            // the ends are handed to the arc drawer, and both together cancel. This keeps start
            // and end following the arc's visible direction.
            if (negativeSweep != facingAway)
            {
                Ge3dPoint point = start;
                start = end;
                end = point;
            }
            // This box is axis-aligned in x and y, which fits the circle that the calling
            // condition requires.
            origin = center;
            origin.x -= radiusX;
            origin.y -= radiusY;
            corner = center;
            corner.x += radiusX;
            corner.y += radiusY;
        }

        /// <summary>
        /// Decides whether the native arc can stand in for tessellation. It refuses a zero sweep, a
        /// box under 2 pixels on a side or outside int range, and arc ends too close to tell apart.
        /// It also refuses an arc whose midpoint lies within 3 pixels of its chord and, when not
        /// printing, a box beyond 7800 pixels from the origin.
        /// </summary>
        private bool miniArcDisplayCondition(GbGraphicsContext gc, Ge3dPoint start, Ge3dPoint end, Ge3dPoint origin, Ge3dPoint corner, Ge3dPoint center)
        {
            if (Math.Abs(this.m_increase) < 1E-06)
            {
                return false;
            }
            GbProjection projection = gc.projection;
            // Copies are transformed, since the struct arguments are used again by the caller.
            Ge3dPoint low = origin;
            Ge3dPoint high = corner;
            projection.viewportTransform(ref low);
            projection.viewportTransform(ref high);
            double swap = low.y;
            low.y = high.y;
            high.y = swap;
            double width = high.x - low.x;
            double height = high.y - low.y;
            if (((int)((width + 0.5) + 1E-06)) < 2 || ((int)((height + 0.5) + 1E-06)) < 2)
            {
                return false;
            }
            if (high.x > 2147483647.0 || low.x < -2147483648.0 || high.y > 2147483647.0 || low.y < -2147483648.0)
            {
                return false;
            }
            if (width > 2147483647.0 || height > 2147483647.0)
            {
                return false;
            }
            // A full circle only needs a valid box; the end point checks below apply to arcs.
            if (this.isPeriodic())
            {
                return true;
            }
            Ge3dPoint arcStart = start;
            Ge3dPoint arcEnd = end;
            projection.viewportTransform(ref arcStart);
            projection.viewportTransform(ref arcEnd);
            int startX = (int)((arcStart.x + 0.5) + 1E-06);
            int startY = (int)((arcStart.y + 0.5) + 1E-06);
            int endX = (int)((arcEnd.x + 0.5) + 1E-06);
            int endY = (int)((arcEnd.y + 0.5) + 1E-06);
            int left = (int)((low.x + 0.5) + 1E-06);
            int bottom = (int)((low.y + 0.5) + 1E-06);
            int right = (int)((high.x + 0.5) + 1E-06);
            int top = (int)((high.y + 0.5) + 1E-06);
            // Ends within 1 pixel in both x and y would make the arc look like a full circle, so
            // that case is refused.
            bool sameX = Math.Abs((long)endX - startX) < 2;
            bool sameY = Math.Abs((long)endY - startY) < 2;
            if (sameX && sameY)
            {
                return false;
            }
            if (sameX || sameY)
            {
                arcStart.z = 0.0;
                arcEnd.z = 0.0;
                if (((int)((arcStart.distance(ref arcEnd) + 0.5) + 1E-06)) < 2)
                {
                    return false;
                }
                // When the ends line up in x, each must be at least 2 pixels from the box's left
                // and right edges. Otherwise the drawn arc would be ambiguous.
                if (sameX && !(Math.Abs((long)left - startX) >= 2 && Math.Abs((long)left - endX) >= 2 && Math.Abs((long)right - startX) >= 2 && Math.Abs((long)right - endX) >= 2))
                {
                    return false;
                }
                if (sameY && !(Math.Abs((long)bottom - startY) >= 2 && Math.Abs((long)bottom - endY) >= 2 && Math.Abs((long)top - startY) >= 2 && Math.Abs((long)top - endY) >= 2))
                {
                    return false;
                }
            }
            // The midpoint goes through the same view and viewport transforms as the ends, so its
            // distance from the chord is in pixels. It is taken from the frame without skin or
            // joint.
            Ge3dPoint middle = this.middlePoint;
            if (projection.m_projectionType != ProjectionType.Parallel2D)
            {
                middle.transformBy(projection.m_vcs);
            }
            projection.viewportTransform(ref middle);
            // Arcs that bulge less than 3 pixels from their chord are refused.
            if (new Ge2dLine(ref arcStart, ref arcEnd).distance(ref middle) < 3.0)
            {
                return false;
            }
            if (!gc.isPrinting)
            {
                if (Math.Abs(low.x) > 7800.0 || Math.Abs(low.y) > 7800.0 || Math.Abs(high.x) > 7800.0 || Math.Abs(high.y) > 7800.0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 偏移的映射椭圆条件
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool offsetConiccurveMiniCondition(GbProjection projection)
        {
            // Perspective views distort the circle, so the native arc path is never used for them.
            if (projection.isPerspective())
            {
                return false;
            }
            Ge3dPoint zVector = this.m_position.w;
            Ge3dPoint viewZ = projection.m_vcsInv.w;
            // True only for a circle whose normal is parallel to the view direction, so it
            // projects to a true circle that fits the square box from offsetConiccurveMini.
            if (zVector.isParallel(ref viewZ) && this.isCircular())
            {
                return true;
            }
            return false;
        }

        #endregion Methods
    }
}

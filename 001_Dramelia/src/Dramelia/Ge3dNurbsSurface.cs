/*
 * Represents a NURBS surface as a grid of control points indexed [u, v], two knot vectors, a
 * degree and a closure flag per direction, and an optional weight grid whose absence marks the
 * surface as polynomial. Building from profiles (extrusion, revolution, skinning, sweeps),
 * reversal and knot insertion all convert to Ellano geometry types, do the work there and come
 * back through FromEllano, with edits copying the resulting fields onto this object. A lazily
 * built cache of sampled iso-parametric polylines feeds wireframe display, bounding boxes and knot
 * picking; members that replace geometry clear it, and transforms move it in place. The drawing
 * and sampling paths take GlobalLocker before GlobalLocker2. The binary readers check element
 * counts against the remaining stream before allocating.
 */
#define DEBUG

namespace Dramelia
{
    using Dramelia.Ellano;
    using Dramelia.StPL;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;

    public partial class Ge3dNurbsSurface : Ge3dSurface, IGe3dEntity
    {
        /// <summary>
        /// True when the surface is periodic in u; FromEllano sets it and asEllanoSurface passes it
        /// back into the Ellano knot object.
        /// </summary>
        protected bool m_uClosed;
        protected bool m_vClosed;
        /// <summary>
        /// Degree in u. The constructors derive it as knot count minus control-point count minus
        /// one; FromEllano replaces that value with the Ellano degree for a periodic direction.
        /// </summary>
        protected int m_uDegree;
        protected int m_vDegree;
        /// <summary>
        /// Grid of control points, first index u, second v. Ge3dPoint behaves as a value type here
        /// (readFrom fills fresh array elements in place), so the array holds the point data itself
        /// and element writes change the surface directly.
        /// </summary>
        protected Ge3dPoint[,] m_controlPoints;
        /// <summary>
        /// Weights in the same [u, v] layout as the control points; null means polynomial, which
        /// isRational, asEllanoSurface, reversed and both writers test.
        /// </summary>
        protected double[,] m_weights;
        /// <summary>
        /// Full knot vector in u, each knot repeated by its multiplicity; its length minus the u
        /// control-point count minus one gives the degree.
        /// </summary>
        protected double[] m_uKnotVector;
        protected double[] m_vKnotVector;
        /// <summary>
        /// Cached sampled polylines in model coordinates, filled by GetSampleCurves and cleared by
        /// members that replace points, knots or weights; null means they must be rebuilt.
        /// </summary>
        private List<Ge3dPoint[]> m_sampleCurves;

        public Ge3dNurbsSurface copy()
        {
            return (Ge3dNurbsSurface) this.Clone();
        }

        /// <summary>
        /// MemberwiseClone gives a shallow copy: the new object shares the control-point, knot,
        /// weight and cache arrays with this one until postCopy replaces them with copies.
        /// </summary>
        public Ge3dNurbsSurface clone()
        {
            return (Ge3dNurbsSurface) base.MemberwiseClone();
        }

        /// <summary>
        /// Keeps the given arrays by reference, so later changes by the caller show up in the
        /// surface. Degrees follow from the sizes: 4 control points in u with 8 u knots give degree
        /// 8 - 4 - 1 = 3. Both directions start open.
        /// </summary>
        public Ge3dNurbsSurface(Ge3dPoint[,] controlPoints, double[] uKnotVector, double[] vKnotVector, double[,] weights)
        {
            int length = controlPoints.GetLength(0);
            int num2 = controlPoints.GetLength(1);
            this.m_controlPoints = controlPoints;
            this.m_weights = weights;
            this.m_uKnotVector = uKnotVector;
            this.m_vKnotVector = vKnotVector;
            this.m_uClosed = false;
            this.m_vClosed = false;
            this.m_uDegree = (uKnotVector.Length - length) - 1;
            this.m_vDegree = (vKnotVector.Length - num2) - 1;
        }

        /// <summary>
        /// Same as the weighted constructor with weights left null, giving a polynomial surface.
        /// </summary>
        public Ge3dNurbsSurface(Ge3dPoint[,] controlPoints, double[] uKnotVector, double[] vKnotVector)
        {
            int length = controlPoints.GetLength(0);
            int num2 = controlPoints.GetLength(1);
            this.m_controlPoints = controlPoints;
            this.m_weights = null;
            this.m_uKnotVector = uKnotVector;
            this.m_vKnotVector = vKnotVector;
            this.m_uClosed = false;
            this.m_vClosed = false;
            this.m_uDegree = (uKnotVector.Length - length) - 1;
            this.m_vDegree = (vKnotVector.Length - num2) - 1;
        }

        /// <summary>
        /// Builds clamped Bezier knot vectors: for n points in a direction the vector holds n zeros
        /// followed by n ones, so the degree is n - 1. With 4 points in u the vector is
        /// 0,0,0,0,1,1,1,1 and the u degree is 3.
        /// </summary>
        public Ge3dNurbsSurface(Ge3dPoint[,] controlPoints)
        {
            int length = controlPoints.GetLength(0);
            int num2 = controlPoints.GetLength(1);
            this.m_controlPoints = controlPoints;
            this.m_weights = null;
            this.m_uKnotVector = new double[length * 2];
            for (int i = 0; i < length; i++)
            {
                this.m_uKnotVector[i] = 0.0;
                this.m_uKnotVector[i + length] = 1.0;
            }
            this.m_vKnotVector = new double[num2 * 2];
            for (int j = 0; j < num2; j++)
            {
                this.m_vKnotVector[j] = 0.0;
                this.m_vKnotVector[j + num2] = 1.0;
            }
            this.m_uClosed = false;
            this.m_vClosed = false;
            this.m_uDegree = (this.m_uKnotVector.Length - length) - 1;
            this.m_vDegree = (this.m_vKnotVector.Length - num2) - 1;
        }

        /// <summary>
        /// Leaves every array null; readFrom or readFromSpeed must fill them before any member that
        /// reads the grid is used.
        /// </summary>
        public Ge3dNurbsSurface()
        {
            this.m_uClosed = false;
            this.m_vClosed = false;
            this.m_uDegree = 0;
            this.m_vDegree = 0;
        }

        /// <summary>
        /// The path line becomes a two-point open Ellano polyline used as the rail of a one-rail
        /// sweep with the closed flag false. A null sweep result returns null.
        /// </summary>
        public static Ge3dNurbsSurface Extrude(Ge3dCurve profile, Ge3dLine path)
        {
            EllanoCurve curve = profile.asEllanoCurve();
            List<Ellano.EllanoPoint> diref1 = new List<Ellano.EllanoPoint>(2)
            {
                (Ellano.EllanoPoint) path.startPoint,
                (Ellano.EllanoPoint) path.endPoint
            };
            Ellano3dPolyline line2 = new Ellano3dPolyline(diref1, false);
            Ellano3dRationalBsplineSurface surface = Ellano3dRationalBsplineSurface.Sweep1Rail(curve, line2, false);
            if (surface == null)
            {
                return null;
            }
            return FromEllano(surface);
        }

        /// <summary>
        /// Converts a polynomial Ellano surface; the result has no weights.
        /// </summary>
        public static Ge3dNurbsSurface FromEllano(Ellano3dBsplineSurface surface)
        {
            // uicp gives the control-point count per direction; only that many rows and columns
            // are copied into new Ge3dPoint values.
            Ellano3dPoint[,] controlPoints = surface.controlPoints;
            int num3 = surface.uKnotData.uicp;
            int num4 = surface.vKnotData.uicp;
            Ge3dPoint[,] points2 = new Ge3dPoint[num3, num4];
            for (int i = 0; i < num3; i++)
            {
                for (int j = 0; j < num4; j++)
                {
                    Ellano3dPoint point = controlPoints[i, j];
                    Ge3dPoint point2 = new Ge3dPoint(point.x, point.y, point.z);
                    points2[i, j] = point2;
                }
            }
            // The expanded knot vector's length is the sum of the multiplicities, counted first so
            // the array can be sized.
            int num7 = 0;
            for (int k = 0; k < surface.uKnotData.knots.Length; k++)
            {
                for (int n = 0; n < surface.uKnotData.knotMulti[k]; n++)
                {
                    num7++;
                }
            }
            int num9 = 0;
            for (int m = 0; m < surface.vKnotData.knots.Length; m++)
            {
                for (int num13 = 0; num13 < surface.vKnotData.knotMulti[m]; num13++)
                {
                    num9++;
                }
            }
            // Each distinct knot is written as many times as its multiplicity: knots 0 and 1 with
            // multiplicities 4 and 4 expand to 0,0,0,0,1,1,1,1.
            double[] uKnotVector = new double[num7];
            int num10 = 0;
            for (int num12 = 0; num12 < surface.uKnotData.knots.Length; num12++)
            {
                for (int num14 = 0; num14 < surface.uKnotData.knotMulti[num12]; num14++)
                {
                    double num34 = surface.uKnotData.knots[num12];
                    uKnotVector[num10] = num34;
                    num10++;
                }
            }
            double[] vKnotVector = new double[num9];
            int num11 = 0;
            for (int num15 = 0; num15 < surface.vKnotData.knots.Length; num15++)
            {
                for (int num16 = 0; num16 < surface.vKnotData.knotMulti[num15]; num16++)
                {
                    double num35 = surface.vKnotData.knots[num15];
                    vKnotVector[num11] = num35;
                    num11++;
                }
            }
            // The constructor derives the degree from the array lengths; for a periodic direction
            // that value is replaced by the Ellano degree and the closed flag is set.
            Ge3dNurbsSurface surface2 = new Ge3dNurbsSurface(points2, uKnotVector, vKnotVector);
            if (surface.isUPeriodic())
            {
                surface2.m_uClosed = true;
                surface2.m_uDegree = surface.uDegree;
            }
            if (surface.isVPeriodic())
            {
                surface2.m_vClosed = true;
                surface2.m_vDegree = surface.vDegree;
            }
            // The iso-parametric curve requested with arguments 0 and 0.0 serves only as a check:
            // when Ellano cannot produce it the conversion returns null, and the curve itself is
            // discarded.
            if (surface.isoParametericCurve(0, 0.0) == null)
            {
                return null;
            }
            return surface2;
        }

        /// <summary>
        /// Converts a rational Ellano surface the same way as the polynomial overload, also copying
        /// each weight into a new array, so the result is rational.
        /// </summary>
        public static Ge3dNurbsSurface FromEllano(Ellano3dRationalBsplineSurface surface)
        {
            Ellano3dPoint[,] controlPoints = surface.controlPoints;
            int num3 = surface.uKnotData.uicp;
            int num4 = surface.vKnotData.uicp;
            Ge3dPoint[,] points2 = new Ge3dPoint[num3, num4];
            double[,] weights = new double[num3, num4];
            for (int i = 0; i < num3; i++)
            {
                for (int j = 0; j < num4; j++)
                {
                    Ellano3dPoint point = controlPoints[i, j];
                    Ge3dPoint point2 = new Ge3dPoint(point.x, point.y, point.z);
                    points2[i, j] = point2;
                    weights[i, j] = surface.weights[i, j];
                }
            }
            int num7 = 0;
            for (int k = 0; k < surface.uKnotData.knots.Length; k++)
            {
                for (int n = 0; n < surface.uKnotData.knotMulti[k]; n++)
                {
                    num7++;
                }
            }
            int num9 = 0;
            for (int m = 0; m < surface.vKnotData.knots.Length; m++)
            {
                for (int num13 = 0; num13 < surface.vKnotData.knotMulti[m]; num13++)
                {
                    num9++;
                }
            }
            double[] uKnotVector = new double[num7];
            int num10 = 0;
            for (int num12 = 0; num12 < surface.uKnotData.knots.Length; num12++)
            {
                for (int num14 = 0; num14 < surface.uKnotData.knotMulti[num12]; num14++)
                {
                    double num36 = surface.uKnotData.knots[num12];
                    uKnotVector[num10] = num36;
                    num10++;
                }
            }
            double[] vKnotVector = new double[num9];
            int num11 = 0;
            for (int num15 = 0; num15 < surface.vKnotData.knots.Length; num15++)
            {
                for (int num16 = 0; num16 < surface.vKnotData.knotMulti[num15]; num16++)
                {
                    double num37 = surface.vKnotData.knots[num15];
                    vKnotVector[num11] = num37;
                    num11++;
                }
            }
            Ge3dNurbsSurface surface2 = new Ge3dNurbsSurface(points2, uKnotVector, vKnotVector, weights);
            if (surface.isUPeriodic())
            {
                surface2.m_uClosed = true;
                surface2.m_uDegree = surface.uDegree;
            }
            if (surface.isVPeriodic())
            {
                surface2.m_vClosed = true;
                surface2.m_vDegree = surface.vDegree;
            }
            if (surface.isoParametericCurve(0, 0.0) == null)
            {
                return null;
            }
            return surface2;
        }

        /// <summary>
        /// The profile is converted to a rational B-spline and revolved about the line through the
        /// path's start and end points. The surface of revolution is then converted to a rational
        /// B-spline surface, and a null result returns null.
        /// </summary>
        public static Ge3dNurbsSurface Revolve(Ge3dCurve profile, Ge3dLine path)
        {
            EllanoRationalBsplineCurve curve = profile.asEllanoCurve().asEllanoRationalBspline();
            Ge3dPoint endPoint = path.endPoint;
            Ellano3dLine line = Ellano3dLine.PointPoint((Ellano3dPoint) path.startPoint, (Ellano3dPoint) endPoint);
            Ellano3dSurfaceOfRevolution revolution = new Ellano3dSurfaceOfRevolution(curve, line);
            if (revolution == null)
            {
                return null;
            }
            Ellano3dRationalBsplineSurface surface2 = revolution.asEllanoRationalBspline();
            if (surface2 == null)
            {
                return null;
            }
            return FromEllano(surface2);
        }

        /// <summary>
        /// Lofts a surface through the curves in list order; an empty list returns null.
        /// </summary>
        public static Ge3dNurbsSurface Skinning(List<Ge3dCurve> curves, [MarshalAs(UnmanagedType.U1)] bool closed)
        {
            bool flag2;
            int count = curves.Count;
            if (count < 1)
            {
                return null;
            }
            // flag ends true unless the first curve is closed and every later one is closed too; a
            // single curve leaves it false because the loop does not run. With closed, open,
            // closed, the second curve sets it.
            bool flag = false;
            flag2 = curves[0].closed;
            for (int i = 1; i < count; i++)
            {
                if (flag2 && (flag2 == curves[i].closed))
                {
                    continue;
                }
                flag = true;
                break;
            }
            // When flag is set, every curve is converted to a rational B-spline and opened,
            // including curves that were already open, so Ellano receives curves of one kind.
            List<EllanoCurve> curves2 = new List<EllanoCurve>(count);
            for (int j = 0; j < count; j++)
            {
                if (flag)
                {
                    curves2.Add(curves[j].asEllanoCurve().asEllanoRationalBspline().opened());
                }
                else
                {
                    curves2.Add(curves[j].asEllanoCurve());
                }
            }
            // The closed argument is passed to Ellano unchanged; it is separate from the curves'
            // own closure tested above.
            Ellano3dRationalBsplineSurface surface = Ellano3dRationalBsplineSurface.Skinning(curves2, closed);
            if (surface == null)
            {
                return null;
            }
            return FromEllano(surface);
        }

        /// <summary>
        /// The rail's closure decides whether the one-rail sweep is closed; a null result returns
        /// null.
        /// </summary>
        public static Ge3dNurbsSurface Sweep1Rail(Ge3dCurve profile, Ge3dCurve sweepPath)
        {
            EllanoCurve curve = profile.asEllanoCurve();
            EllanoCurve curve2 = sweepPath.asEllanoCurve();
            Ellano3dRationalBsplineSurface surface = Ellano3dRationalBsplineSurface.Sweep1Rail(curve, curve2, sweepPath.closed);
            if (surface == null)
            {
                return null;
            }
            return FromEllano(surface);
        }

        public static Ge3dNurbsSurface Sweep2Rail(Ge3dCurve profile, Ge3dCurve sweepPath1, Ge3dCurve sweepPath2)
        {
            EllanoCurve curve = profile.asEllanoCurve();
            EllanoCurve curve2 = sweepPath1.asEllanoCurve();
            EllanoCurve curve3 = sweepPath2.asEllanoCurve();
            // When the rails differ in closure, the closed one is opened so both rails match, and
            // the sweep is closed only when both rails are.
            if (sweepPath1.closed != sweepPath2.closed)
            {
                if (sweepPath1.closed)
                {
                    curve2 = curve2.asEllanoRationalBspline().opened();
                }
                if (sweepPath2.closed)
                {
                    curve3 = curve3.asEllanoRationalBspline().opened();
                }
            }
            Ellano3dRationalBsplineSurface surface = Ellano3dRationalBsplineSurface.Sweep2Rail(curve, curve2, curve3, sweepPath1.closed && sweepPath2.closed);
            if (surface == null)
            {
                return null;
            }
            return FromEllano(surface);
        }
        public override GeometryType geometryType
        {
            get
            {
                return GeometryType.NurbsSurface;
            }
        }

        /// <summary>
        /// Indices are checked only by the array itself: u must be below uSize and v below vSize.
        /// </summary>
        public Ge3dPoint get_controlPoint(int u, int v)
        {
            return this.m_controlPoints[u, v];
        }

        /// <summary>
        /// Replacing a point clears the sample cache so the next display resamples the changed
        /// surface.
        /// </summary>
        public void set_controlPoint(int u, int v, Ge3dPoint value)
        {
            this.m_controlPoints[u, v] = value;
            this.m_sampleCurves = null;
        }

        /// <summary>
        /// The getter returns the live array, so element writes through it skip the cache clearing
        /// done by the setter; call ClearSampleCache after such edits so the cached polylines are
        /// rebuilt.
        /// </summary>
        public Ge3dPoint[,] controlPoints
        {
            get
            {
                return this.m_controlPoints;
            }
            set
            {
                this.m_controlPoints = value;
                this.m_sampleCurves = null;
            }
        }

        /// <summary>
        /// Replacing a knot vector clears the cache; the degree is not recomputed from the new
        /// length.
        /// </summary>
        public double[] uKnotVector
        {
            get
            {
                return this.m_uKnotVector;
            }
            set
            {
                this.m_uKnotVector = value;
                this.m_sampleCurves = null;
            }
        }

        public double[] vKnotVector
        {
            get
            {
                return this.m_vKnotVector;
            }
            set
            {
                this.m_vKnotVector = value;
                this.m_sampleCurves = null;
            }
        }

        /// <summary>
        /// Changing closure leaves the sample cache in place; asEllanoSurface and asTrimmedSurface
        /// read the flag.
        /// </summary>
        public bool uClosed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_uClosed;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_uClosed = value;
            }
        }

        public bool vClosed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_vClosed;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_vClosed = value;
            }
        }

        /// <summary>
        /// The setter only stores the value; the knots and the cache are left as they are.
        /// </summary>
        public int uDegree
        {
            get
            {
                return this.m_uDegree;
            }
            set
            {
                this.m_uDegree = value;
            }
        }

        public int vDegree
        {
            get
            {
                return this.m_vDegree;
            }
            set
            {
                this.m_vDegree = value;
            }
        }

        /// <summary>
        /// Number of control points in u, the first dimension of the grid.
        /// </summary>
        public int uSize
        {
            get
            {
                return this.m_controlPoints.GetLength(0);
            }
        }

        public int vSize
        {
            get
            {
                return this.m_controlPoints.GetLength(1);
            }
        }

        /// <summary>
        /// IndexerName makes the indexer visible as weight to other .NET languages. On a polynomial
        /// surface m_weights is null, so reading throws NullReferenceException.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("weight")]
        public double this[int u, int v]
        {
            get
            {
                return this.m_weights[u, v];
            }
        }

        /// <summary>
        /// Setting null makes the surface polynomial. A new grid should cover the control-point
        /// dimensions, because asEllanoSurface copies weights over the control-point ranges.
        /// </summary>
        public double[,] weights
        {
            get
            {
                return this.m_weights;
            }
            set
            {
                this.m_weights = value;
                this.m_sampleCurves = null;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool isNurbsSurface()
        {
            return true;
        }

        /// <summary>
        /// True exactly when a weight grid is present; the weight values themselves are not
        /// examined.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool isRational()
        {
            return ((this.m_weights != null) ? true : false);
        }

        /// <summary>
        /// Replaces the arrays shared after a memberwise copy with copies of the control points,
        /// knots, optional weights and each cached polyline, so edits to the copy do not reach the
        /// original. Because the points are values, array Clone copies the point data.
        /// </summary>
        public override StObject postCopy()
        {
            base.postCopy();
            this.m_controlPoints = (Ge3dPoint[,]) this.m_controlPoints.Clone();
            this.m_uKnotVector = (double[]) this.m_uKnotVector.Clone();
            this.m_vKnotVector = (double[]) this.m_vKnotVector.Clone();
            if (this.m_weights != null)
            {
                this.m_weights = (double[,]) this.m_weights.Clone();
            }
            if (null != this.m_sampleCurves)
            {
                List<Ge3dPoint[]> list = new List<Ge3dPoint[]>(this.m_sampleCurves.Count);
                for (int i = 0; i < this.m_sampleCurves.Count; i++)
                {
                    list.Add((Ge3dPoint[]) this.m_sampleCurves[i].Clone());
                }
                this.m_sampleCurves = list;
            }
            return this;
        }

        /// <summary>
        /// Draws the wireframe: the cached sample polylines go into the buffer at the projection's
        /// pixel accuracy, are moved by the joint matrix when there is one, and are drawn with the
        /// pen. A surface without control points draws nothing.
        /// </summary>
        public override void displayOn(GbGraphicsContext gc, GbGraphicsWork buffer, GraphicsPen pen, GbBrush brush)
        {
            if (null != this.m_controlPoints)
            {
                // The two locks are taken in the same order as in expand, both boundingBox
                // overloads and asIndexedFaceSet.
                using (new Lock(StObject.GlobalLocker))
                {
                    using (new Lock(StObject.GlobalLocker2))
                    {
                        double pixelAccuracy = gc.projection.m_pixelAccuracy;
                        this.expand(buffer, 0, pixelAccuracy);
                        Ge3dMatrix jointMatrix = this.getJointMatrix(gc.projection);
                        if (jointMatrix != null)
                        {
                            buffer.transformBy(jointMatrix);
                        }
                        buffer.displayPolyline(gc, pen);
                    }
                }
            }
        }

        /// <summary>
        /// Shades through RenderNurbsSurface with no block; the buffer is not used on this path.
        /// </summary>
        public override void renderFace(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material)
        {
            RenderNurbsSurface(rc, this, material, null);
        }

        /// <summary>
        /// Writes the sample polylines into the buffer, initializing it first only when startIndex
        /// is 0; any other startIndex appends after the points already there.
        /// </summary>
        public override void expand(GbGraphicsWork buffer, int startIndex, double tol)
        {
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    if (startIndex == 0)
                    {
                        buffer.initialize();
                    }
                    // The cache is built at the first tolerance requested. While it exists, later
                    // calls reuse it whatever tol they pass.
                    List<Ge3dPoint[]> list = this.GetSampleCurves(tol);
                    int count = list.Count;
                    for (int i = 0; i < count; i++)
                    {
                        Ge3dPoint[] pointArray = list[i];
                        int length = pointArray.Length;
                        for (int j = 0; j < length; j++)
                        {
                            // The end points of each polyline are tagged CurveXAxis and the inner
                            // points Line.
                            if ((j == 0) || (j == (length - 1)))
                            {
                                buffer.addPoint(ref pointArray[j], VertexType.CurveXAxis);
                            }
                            else
                            {
                                buffer.addPoint(ref pointArray[j], VertexType.Line);
                            }
                        }
                        // The last point's flag is then overwritten with Break, ending the
                        // polyline so the next one does not join it; in a two-point polyline only
                        // the first point keeps CurveXAxis.
                        buffer.flags[buffer.count - 1] = VertexType.Break;
                    }
                }
            }
        }

        /// <summary>
        /// A surface closed in both directions is opened in u and v before conversion; one closed
        /// in only one direction is converted as it is. The result is bounded by a polyline at tol.
        /// </summary>
        public override Ge3dTrimmedSurface asTrimmedSurface(double tol)
        {
            EllanoSurface surface = this.asEllanoSurface();
            if (this.m_uClosed && this.m_vClosed)
            {
                // The cast picks the polynomial or rational type, so the matching uOpened and
                // vOpened are called.
                surface = surface is Ellano3dBsplineSurface ? (EllanoSurface) ((Ellano3dBsplineSurface) surface).uOpened().vOpened() : ((Ellano3dRationalBsplineSurface) surface).uOpened().vOpened();
            }
            return Ge3dTrimmedSurface.FromEllano(surface.asEllano3dPolylineBoundedSurface(tol));
        }

        /// <summary>
        /// Turns the tol-based point grid into one open polyline per second-index column: a 5 by 3
        /// grid gives 3 polylines of 5 points each, which become the sections of a Ge3dSkinning.
        /// </summary>
        public Ge3dSkinning asSkinning(double tol)
        {
            Ellano3dPoint[,] pointArray = this.grid(tol);
            int length = pointArray.GetLength(0);
            int num2 = pointArray.GetLength(1);
            List<Ge3dCurve> curves = new List<Ge3dCurve>(num2);
            for (int i = 0; i < num2; i++)
            {
                Ge3dPoint[] points = new Ge3dPoint[length];
                for (int j = 0; j < length; j++)
                {
                    points[j] = new Ge3dPoint((Ellano.EllanoPoint) pointArray[j, i]);
                }
                curves.Add(new Ge3dPolyline(points, false));
            }
            return new Ge3dSkinning(curves);
        }

        /// <summary>
        /// Chooses a sampling tolerance: the projection's pixel accuracy, raised to the accuracy
        /// the projection reports at the centre of the wireframe's bounding box when that is
        /// larger. For example, 0.1 overall and 0.4 at the centre gives 0.4, the coarser value.
        /// </summary>
        public override Ge3dIndexedFaceSet asIndexedFaceSet(GbGraphicsWork buffer, GbProjection projection, GbTexture texture, [MarshalAs(UnmanagedType.U1)] bool isSmooth, [MarshalAs(UnmanagedType.U1)] bool to3ds)
        {
            double pixelAccuracy;
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    pixelAccuracy = projection.m_pixelAccuracy;
                    this.expand(buffer, 0, pixelAccuracy);
                    Ge3dBox box = new Ge3dBox();
                    buffer.boundingBox(box);
                    Ge3dPoint startPoint = box.center();
                    double num2 = projection.getPixelAccuracy(startPoint);
                    if (pixelAccuracy < num2)
                    {
                        pixelAccuracy = num2;
                    }
                }
            }
            // The locks are released before the skinning is built from asSkinning at the chosen
            // tolerance; it is then meshed as smooth.
            Ge3dSkinning skinning = this.asSkinning(pixelAccuracy);
            if (skinning == null)
            {
                return null;
            }
            skinning.smooth = true;
            return skinning.asIndexedFaceSetFromNURBS(buffer, projection, texture, true, to3ds);
        }

        public override EllanoSurface asEllanoSurface()
        {
            int length = this.m_controlPoints.GetLength(0);
            int num2 = this.m_controlPoints.GetLength(1);
            // The closed flags go into the knot objects, so a periodic surface stays periodic in
            // Ellano form.
            EllanoBsplineKnot knotVector = new EllanoBsplineKnot(this.m_uDegree, length, this.m_uClosed, this.m_uKnotVector);
            EllanoBsplineKnot knot2 = new EllanoBsplineKnot(this.m_vDegree, num2, this.m_vClosed, this.m_vKnotVector);
            // Each control point is cast to an Ellano point in a new array, so the Ellano surface
            // does not share the control-point array either.
            Ellano3dPoint[,] pointArray = new Ellano3dPoint[length, num2];
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < num2; j++)
                {
                    pointArray[i, j] = (Ellano3dPoint) this.m_controlPoints[i, j];
                }
            }
            // Without weights the result is a Ellano3dBsplineSurface, not the rational type, so
            // insertKnot's "as" cast yields null for it.
            if (this.m_weights == null)
            {
                return new Ellano3dBsplineSurface(knotVector, knot2, pointArray);
            }
            // Weights are copied so the Ellano surface does not share this array.
            double[,] weights = new double[length, num2];
            for (int k = 0; k < length; k++)
            {
                for (int m = 0; m < num2; m++)
                {
                    weights[k, m] = this.m_weights[k, m];
                }
            }
            return new Ellano3dRationalBsplineSurface(knotVector, knot2, pointArray, weights);
        }

        /// <summary>
        /// Transforms the control points in place and moves any cached polylines by the same
        /// matrix, so the cache stays valid without resampling. Weights and knots are unchanged.
        /// </summary>
        public override void transformBy(Ge3dMatrix m)
        {
            int length = this.m_controlPoints.GetLength(0);
            int num2 = this.m_controlPoints.GetLength(1);
            List<Ge3dPoint[]> list = this.m_sampleCurves;
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < num2; j++)
                {
                    this.m_controlPoints[i, j].transformBy(m);
                }
            }
            if (list != null)
            {
                int num4 = list.Count;
                for (int k = 0; k < num4; k++)
                {
                    int num5 = list[k].Length;
                    for (int n = 0; n < num5; n++)
                    {
                        list[k][n].transformBy(m);
                    }
                }
                this.m_sampleCurves = list;
            }
        }

        /// <summary>
        /// Follows the same steps as the 3D overload, applying the 2D matrix to each control point
        /// and each cached point.
        /// </summary>
        public override void transformBy(Ge2dMatrix m)
        {
            int length = this.m_controlPoints.GetLength(0);
            int num2 = this.m_controlPoints.GetLength(1);
            List<Ge3dPoint[]> list = this.m_sampleCurves;
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < num2; j++)
                {
                    this.m_controlPoints[i, j].transformBy(m);
                }
            }
            if (list != null)
            {
                int num4 = list.Count;
                for (int k = 0; k < num4; k++)
                {
                    int num5 = list[k].Length;
                    for (int n = 0; n < num5; n++)
                    {
                        list[k][n].transformBy(m);
                    }
                }
                this.m_sampleCurves = list;
            }
        }

        /// <summary>
        /// Flattens the grid row by row in u: point [i, j] lands at index i * vSize + j, so in a 3
        /// by 4 grid point [1, 2] is at index 6. The returned array is new and holds copies of the
        /// points.
        /// </summary>
        public override Ge3dPoint[] getGripPoints()
        {
            int length = this.m_controlPoints.GetLength(0);
            int num2 = this.m_controlPoints.GetLength(1);
            Ge3dPoint[] pointArray = new Ge3dPoint[num2 * length];
            int index = 0;
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < num2; j++)
                {
                    pointArray[index] = this.m_controlPoints[i, j];
                    index++;
                }
            }
            return pointArray;
        }

        /// <summary>
        /// Inverse of getGripPoints with the same index order; points must hold exactly uSize *
        /// vSize entries.
        /// </summary>
        public override void setGripPoints(Ge3dPoint[] points, int[] flags)
        {
            int length = this.m_controlPoints.GetLength(0);
            int num2 = this.m_controlPoints.GetLength(1);
            bool flag = (num2 * length) == points.Length;
            // The #define DEBUG at the top of the file makes this Debug.Assert call compile in
            // every build configuration.
            global::System.Diagnostics.Debug.Assert(flag);
            this.m_sampleCurves = null;
            int index = 0;
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < num2; j++)
                {
                    this.m_controlPoints[i, j] = points[index];
                    index++;
                }
            }
        }

        /// <summary>
        /// The corner control point [0, 0] stands for the surface.
        /// </summary>
        public override Ge3dPoint getSamplePoint()
        {
            return this.m_controlPoints[0, 0];
        }

        /// <summary>
        /// Maps each control point through param in place after clearing the cache. On the first
        /// failure it returns false, and the points already mapped stay changed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametric(GbParametricParam param)
        {
            int length = this.m_controlPoints.GetLength(0);
            int num2 = this.m_controlPoints.GetLength(1);
            this.m_sampleCurves = null;
            for (int i = 0; i < length; i++)
            {
                for (int j = 0; j < num2; j++)
                {
                    if (!param.parametricPoint(ref this.m_controlPoints[i, j]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Maps only the first grip point, control point [0, 0], and translates the whole surface
        /// by how far that point moved, keeping its shape. Returns false without change when the
        /// mapping fails.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametricProportional(GbParametricParam param)
        {
            Ge3dPoint[] gripPoints = this.getGripPoints();
            Ge3dPoint startPoint = gripPoints[0];
            Ge3dPoint point2 = startPoint;
            if (!param.parametricPoint(ref point2))
            {
                return false;
            }
            point2.sub(ref startPoint);
            this.translateBy(ref point2);
            return true;
        }

        /// <summary>
        /// Moves the surface like parametricProportional, but only when param reports the grip
        /// points as moving; a failed point mapping is ignored, and the result is always true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override bool parametricNoParametric(GbParametricParam param)
        {
            Ge3dPoint[] gripPoints = this.getGripPoints();
            if (param.isMovementPoints(gripPoints))
            {
                Ge3dPoint startPoint = gripPoints[0];
                Ge3dPoint point2 = startPoint;
                if (param.parametricPoint(ref point2))
                {
                    point2.sub(ref startPoint);
                    this.translateBy(ref point2);
                }
            }
            return true;
        }

        public override void reversed([MarshalAs(UnmanagedType.U1)] bool withSkins)
        {
            Ge3dNurbsSurface surface;
            if (this.m_weights != null)
            {
                // Reversal goes through the Ellano surface and back. The fields are copied onto this
                // object so existing references see the result.
                surface = FromEllano(((Ellano3dRationalBsplineSurface) this.asEllanoSurface()).reverse());
            }
            else
            {
                surface = FromEllano(((Ellano3dBsplineSurface) this.asEllanoSurface()).reverse());
            }
            this.m_controlPoints = surface.m_controlPoints;
            this.m_uKnotVector = surface.m_uKnotVector;
            this.m_vKnotVector = surface.m_vKnotVector;
            this.m_weights = surface.m_weights;
            this.m_uClosed = surface.m_uClosed;
            this.m_vClosed = surface.m_vClosed;
            this.m_uDegree = surface.m_uDegree;
            this.m_vDegree = surface.m_vDegree;
            // The skins are reversed after the geometry, starting at entry 0 of the owner's list.
            if (withSkins)
            {
                this.reversedSkins(0);
            }
        }

        public override void reversed()
        {
            this.reversed(true);
        }

        /// <summary>
        /// Reverses the owner's skins over one entry per control point, starting at offset: a 4 by
        /// 5 grid reverses 20 entries. Returns that count, or 0 when there is no owner or skin
        /// list, so a caller can advance its offset.
        /// </summary>
        public virtual int reversedSkins(int offset)
        {
            if ((this.m_obj != null) && (this.m_obj.skins != null))
            {
                int count = this.m_controlPoints.Length;
                this.m_obj.skins.Reverse(offset, count);
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Splits the surface into curves through the skinning built at a tolerance read from a
        /// system variable.
        /// </summary>
        public virtual List<Ge3dCurve> explode()
        {
            double tol = GbSystemVariable.GetDouble(8221);
            return this.asSkinning(tol).explode();
        }

        /// <summary>
        /// Samples into a temporary buffer with initial capacity 150, at the projection's pixel
        /// accuracy or at Tolerance2.Tol without a projection, applies any joint matrix and fills
        /// box. Sampling goes through the cache, so a cache built earlier at another tolerance is
        /// used as it is.
        /// </summary>
        public virtual void boundingBox(Ge3dBox box, GbProjection projection)
        {
            GbGraphicsWork buffer = new GbGraphicsWork(150);
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    if (null != projection)
                    {
                        double pixelAccuracy = projection.m_pixelAccuracy;
                        this.expand(buffer, 0, pixelAccuracy);
                    }
                    else
                    {
                        this.expand(buffer, 0, Tolerance2.Tol);
                    }
                    Ge3dMatrix jointMatrix = this.getJointMatrix(projection);
                    if (jointMatrix != null)
                    {
                        buffer.transformBy(jointMatrix);
                    }
                    buffer.boundingBox(box, projection, 0);
                }
            }
        }

        /// <summary>
        /// Samples the same way at Tolerance2.Tol, with no joint matrix, and measures the result as
        /// a 2D box.
        /// </summary>
        public virtual void boundingBox(Ge2dBox box)
        {
            GbGraphicsWork buffer = new GbGraphicsWork(150);
            using (new Lock(StObject.GlobalLocker))
            {
                using (new Lock(StObject.GlobalLocker2))
                {
                    this.expand(buffer, 0, Tolerance2.Tol);
                    buffer.boundingBox(box, 0);
                }
            }
        }

        /// <summary>
        /// Inserts one knot near a picked point. It works only on rational surfaces and only once
        /// the sample cache exists, which display or expand builds; otherwise it returns false
        /// without changes.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool insertKnot(Ge3dPoint knot)
        {
            Ellano3dRationalBsplineSurface surface = this.asEllanoSurface() as Ellano3dRationalBsplineSurface;
            if (surface == null)
            {
                return false;
            }
            List<Ge3dPoint[]> list = this.m_sampleCurves;
            if (list == null)
            {
                return false;
            }
            Ellano3dRationalBsplineSurface parent = surface;
            int count = list.Count;
            int num2 = 0;
            double maxValue = double.MaxValue;
            // Finds the sampled polyline holding the segment nearest to the point, skipping
            // segments whose ends are equal within Tolerance2.Tol. When every segment is skipped,
            // the index stays 0.
            for (int i = 0; i < count; i++)
            {
                Ge3dPoint[] pointArray = list[i];
                int num5 = 0;
                int num6 = pointArray.Length - 1;
                while (num5 < num6)
                {
                    if (!pointArray[num5].Equals(ref pointArray[num5 + 1], Tolerance2.Tol))
                    {
                        double num7 = new Ge3dLine(ref pointArray[num5], ref pointArray[num5 + 1]).lineSegmentDistance(ref knot);
                        if (num7 < maxValue)
                        {
                            maxValue = num7;
                            num2 = i;
                        }
                    }
                    num5++;
                }
            }
            // The parity of that polyline's cache index picks the direction: even inserts in u
            // (direction 0), odd in v (direction 1).
            int num8 = 0;
            if ((num2 % 2) != 0)
            {
                num8 = 1;
            }
            double newKnot = 0.0;
            // The point is mapped to surface parameters; null means it could not be located, and
            // nothing changes.
            Ellano2dPoint point = surface.parameterAt((Ellano3dPoint) knot);
            if (point == null)
            {
                return false;
            }
            if (num8 == 0)
            {
                EllanoParameterSection uParameterSection = surface.uParameterSection;
                // A knot goes in only strictly inside the parameter range: with u running from 0
                // to 1, a point at u = 0.4 inserts 0.4, while u = 0 or u = 1 inserts nothing. In
                // that case parent is still the unmodified surface, which is converted back, and
                // the method returns true.
                if (point.x > uParameterSection.start)
                {
                    newKnot = point.x;
                    if (newKnot < uParameterSection.end)
                    {
                        parent = surface.insertKnot(newKnot, 0);
                        if (parent == null)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                EllanoParameterSection vParameterSection = surface.vParameterSection;
                if (point.y > vParameterSection.start)
                {
                    newKnot = point.y;
                    if (newKnot < vParameterSection.end)
                    {
                        parent = surface.insertKnot(newKnot, 1);
                        if (parent == null)
                        {
                            return false;
                        }
                    }
                }
            }
            // The result replaces every field of this object and the cache is cleared, since the
            // control grid may have gained a row or column.
            Ge3dNurbsSurface surface3 = FromEllano(parent);
            this.m_controlPoints = surface3.m_controlPoints;
            this.m_weights = surface3.m_weights;
            this.m_uKnotVector = surface3.m_uKnotVector;
            this.m_vKnotVector = surface3.m_vKnotVector;
            this.m_uClosed = surface3.m_uClosed;
            this.m_vClosed = surface3.m_vClosed;
            this.m_uDegree = surface3.m_uDegree;
            this.m_vDegree = surface3.m_vDegree;
            this.m_sampleCurves = null;
            return true;
        }

        /// <summary>
        /// Writes version 0, then the degrees, closure flags, grid dimensions, the points row by
        /// row, each knot vector after its length, and the weight grid's dimensions and values.
        /// readFrom reads in the same order, so the two must change together.
        /// </summary>
        public override void writeTo(BinaryWriter writer)
        {
            StObject.WriteVersionNumber(writer, 0);
            StObject.Write7BitEncodedInt(writer, this.m_uDegree);
            StObject.Write7BitEncodedInt(writer, this.m_vDegree);
            writer.Write(this.m_uClosed);
            writer.Write(this.m_vClosed);
            int length = this.m_controlPoints.GetLength(0);
            int num2 = this.m_controlPoints.GetLength(1);
            StObject.Write7BitEncodedInt(writer, length);
            StObject.Write7BitEncodedInt(writer, num2);
            for (int i = 0; i < length; i++)
            {
                for (int k = 0; k < num2; k++)
                {
                    this.m_controlPoints[i, k].writeTo(writer);
                }
            }
            int num6 = this.m_uKnotVector.Length;
            StObject.Write7BitEncodedInt(writer, num6);
            for (int j = 0; j < num6; j++)
            {
                writer.Write(this.m_uKnotVector[j]);
            }
            int num7 = this.m_vKnotVector.Length;
            StObject.Write7BitEncodedInt(writer, num7);
            for (int m = 0; m < num7; m++)
            {
                writer.Write(this.m_vKnotVector[m]);
            }
            // A polynomial surface writes dimensions 0 and 0 and no values, which the readers take
            // as no weights.
            if (this.m_weights == null)
            {
                StObject.Write7BitEncodedInt(writer, 0);
                StObject.Write7BitEncodedInt(writer, 0);
            }
            else
            {
                length = this.m_weights.GetLength(0);
                num2 = this.m_weights.GetLength(1);
                StObject.Write7BitEncodedInt(writer, length);
                StObject.Write7BitEncodedInt(writer, num2);
                for (int n = 0; n < length; n++)
                {
                    for (int num8 = 0; num8 < num2; num8++)
                    {
                        writer.Write(this.m_weights[n, num8]);
                    }
                }
            }
        }

        /// <summary>
        /// The version number is read but not checked.
        /// </summary>
        public override void readFrom(BinaryReader reader)
        {
            StObject.ReadVersionNumber(reader);
            this.m_uDegree = StObject.Read7BitEncodedInt(reader);
            this.m_vDegree = StObject.Read7BitEncodedInt(reader);
            this.m_uClosed = reader.ReadBoolean();
            this.m_vClosed = reader.ReadBoolean();
            int num2 = StObject.Read7BitEncodedInt(reader);
            int num3 = StObject.Read7BitEncodedInt(reader);
            // The counts come from the stream, so each is checked against the bytes left before
            // allocating; control points are checked at one byte per point.
            CheckAvailable(reader, num2, num3, 1);
            this.m_controlPoints = new Ge3dPoint[num2, num3];
            for (int i = 0; i < num2; i++)
            {
                for (int k = 0; k < num3; k++)
                {
                    // Each point is read in place into its new array element.
                    this.m_controlPoints[i, k].readFrom(reader);
                }
            }
            int num6 = StObject.Read7BitEncodedInt(reader);
            CheckAvailable(reader, num6, 1, sizeof(double));
            this.m_uKnotVector = new double[num6];
            for (int j = 0; j < num6; j++)
            {
                this.m_uKnotVector[j] = reader.ReadDouble();
            }
            int num7 = StObject.Read7BitEncodedInt(reader);
            CheckAvailable(reader, num7, 1, sizeof(double));
            this.m_vKnotVector = new double[num7];
            for (int m = 0; m < num7; m++)
            {
                this.m_vKnotVector[m] = reader.ReadDouble();
            }
            num2 = StObject.Read7BitEncodedInt(reader);
            num3 = StObject.Read7BitEncodedInt(reader);
            // When both dimensions are 0 the field is not assigned, so a surface that already had
            // weights keeps them. Otherwise a grid is read even when one dimension is 0.
            if ((num2 > 0) || (num3 > 0))
            {
                CheckAvailable(reader, num2, num3, sizeof(double));
                this.m_weights = new double[num2, num3];
                for (int n = 0; n < num2; n++)
                {
                    for (int num8 = 0; num8 < num3; num8++)
                    {
                        this.m_weights[n, num8] = reader.ReadDouble();
                    }
                }
            }
        }

        /// <summary>
        /// Writes the same fields as writeTo into a memory buffer, with no version number and with
        /// the points' own fast format. WriteToBlock then passes the buffer to writer, and
        /// readFromSpeed reads it back as a count followed by that many bytes. 0x60 is only the
        /// buffer's starting capacity.
        /// </summary>
        public override void writeToSpeed(BinaryWriter writer)
        {
            using (MemoryStream output = new MemoryStream(0x60))
            {
                using (BinaryWriter writer2 = new BinaryWriter(output, StSystem.Encoding))
                {
                    StObject.Write7BitEncodedInt(writer2, this.m_uDegree);
                    StObject.Write7BitEncodedInt(writer2, this.m_vDegree);
                    writer2.Write(this.m_uClosed);
                    writer2.Write(this.m_vClosed);
                    int length = this.m_controlPoints.GetLength(0);
                    int num2 = this.m_controlPoints.GetLength(1);
                    StObject.Write7BitEncodedInt(writer2, length);
                    StObject.Write7BitEncodedInt(writer2, num2);
                    for (int i = 0; i < length; i++)
                    {
                        for (int num5 = 0; num5 < num2; num5++)
                        {
                            this.m_controlPoints[i, num5].writeToSpeed(writer2);
                        }
                    }
                    int num6 = this.m_uKnotVector.Length;
                    StObject.Write7BitEncodedInt(writer2, num6);
                    for (int j = 0; j < num6; j++)
                    {
                        writer2.Write(this.m_uKnotVector[j]);
                    }
                    int num7 = this.m_vKnotVector.Length;
                    StObject.Write7BitEncodedInt(writer2, num7);
                    for (int m = 0; m < num7; m++)
                    {
                        writer2.Write(this.m_vKnotVector[m]);
                    }
                    if (this.m_weights == null)
                    {
                        StObject.Write7BitEncodedInt(writer2, 0);
                        StObject.Write7BitEncodedInt(writer2, 0);
                    }
                    else
                    {
                        length = this.m_weights.GetLength(0);
                        num2 = this.m_weights.GetLength(1);
                        StObject.Write7BitEncodedInt(writer2, length);
                        StObject.Write7BitEncodedInt(writer2, num2);
                        for (int n = 0; n < length; n++)
                        {
                            for (int num8 = 0; num8 < num2; num8++)
                            {
                                writer2.Write(this.m_weights[n, num8]);
                            }
                        }
                    }
                    StObject.WriteToBlock(writer2, writer);
                }
            }
        }

        /// <summary>
        /// Reads a length-prefixed block into memory and parses it there, so the outer reader
        /// advances by the block's length even when the inner data is short or damaged.
        /// </summary>
        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            int count = StObject.Read7BitEncodedInt(reader);
            Stream baseStream = reader.BaseStream;
            // On a seekable stream the count is clipped to the bytes left: a count of 500 with 200
            // bytes remaining reads 200.
            if ((count > 0) && baseStream.CanSeek)
            {
                count = (int) Math.Min((long) count, Math.Max(0L, baseStream.Length - baseStream.Position));
            }
            using (MemoryStream input = new MemoryStream(reader.ReadBytes(count)))
            {
                using (BinaryReader reader2 = new BinaryReader(input, StSystem.Encoding))
                {
                    // A short block stops parsing quietly through the EndOfStreamException
                    // handler: fields read before the end keep their new values and the rest keep
                    // their old ones. An InvalidDataException from a negative count is not caught.
                    try
                    {
                        this.m_uDegree = StObject.Read7BitEncodedInt(reader2);
                        this.m_vDegree = StObject.Read7BitEncodedInt(reader2);
                        this.m_uClosed = reader2.ReadBoolean();
                        this.m_vClosed = reader2.ReadBoolean();
                        int num3 = StObject.Read7BitEncodedInt(reader2);
                        int num4 = StObject.Read7BitEncodedInt(reader2);
                        // The inner stream is a memory stream and so seekable, so CheckAvailable
                        // always measures here, and a count too large for the block throws
                        // EndOfStreamException, which the handler catches.
                        CheckAvailable(reader2, num3, num4, 1);
                        this.m_controlPoints = new Ge3dPoint[num3, num4];
                        for (int i = 0; i < num3; i++)
                        {
                            for (int k = 0; k < num4; k++)
                            {
                                this.m_controlPoints[i, k].readFromSpeed(reader2, model);
                            }
                        }
                        int num7 = StObject.Read7BitEncodedInt(reader2);
                        CheckAvailable(reader2, num7, 1, sizeof(double));
                        this.m_uKnotVector = new double[num7];
                        for (int j = 0; j < num7; j++)
                        {
                            this.m_uKnotVector[j] = reader2.ReadDouble();
                        }
                        num7 = StObject.Read7BitEncodedInt(reader2);
                        CheckAvailable(reader2, num7, 1, sizeof(double));
                        this.m_vKnotVector = new double[num7];
                        for (int m = 0; m < num7; m++)
                        {
                            this.m_vKnotVector[m] = reader2.ReadDouble();
                        }
                        num3 = StObject.Read7BitEncodedInt(reader2);
                        num4 = StObject.Read7BitEncodedInt(reader2);
                        if ((num3 > 0) || (num4 > 0))
                        {
                            CheckAvailable(reader2, num3, num4, sizeof(double));
                            this.m_weights = new double[num3, num4];
                            for (int n = 0; n < num3; n++)
                            {
                                for (int num8 = 0; num8 < num4; num8++)
                                {
                                    this.m_weights[n, num8] = reader2.ReadDouble();
                                }
                            }
                        }
                    }
                    catch (EndOfStreamException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Applies the material unless picking, then draws through GlRenderingContext, with one
        /// texture coordinate per control point when the material enables a texture and the context
        /// is not picking, and without them otherwise. The sampling tolerance is set to 50 before
        /// and after drawing, and the result is always true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool RenderNurbsSurface(GlRenderingContext rc, Ge3dNurbsSurface surface, GbMaterial material, IBlockClosure block)
        {
            GbTexture texture = null;
            bool flag = material.isEnableTexture(rc);
            if (flag)
            {
                texture = material.texture;
            }
            if (!rc.isPicking)
            {
                material.renderOn(rc);
            }
            GlRenderingContext.nurbsSamplingTolerance = 50f;
            // A GL capability is enabled only around the textured draw and disabled right after
            // it.
            if (!rc.isPicking && flag)
            {
                Module1.glEnable(0xde1);
                GlRenderingContext.RenderNurbsSurface(surface, 0x186ac, ComputeTextureCoords(surface, texture), block);
                Module1.glDisable(0xde1);
            }
            else
            {
                GlRenderingContext.RenderNurbsSurface(surface, 0x186ac, null, block);
            }
            GlRenderingContext.nurbsSamplingTolerance = 50f;
            Module1.glDisable(0xb24);
            return true;
        }

        /// <summary>
        /// Draws the surface's edges in one colour with lighting off and restores the lighting
        /// state afterwards. Colour channels are scaled from 0-255 to 0-1, so 255 gives 1.0 and 51
        /// gives 0.2.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool RenderNurbsSurfaceEdge(GlRenderingContext rc, Ge3dNurbsSurface surface, Color color, IBlockClosure block)
        {
            bool enableLighting = rc.pushDisableLighting();
            Module1.glColor4f((float) (color.R / 255.0), (float) (color.G / 255.0), (float) (color.B / 255.0), (float) (color.A / 255.0));
            GlRenderingContext.nurbsSamplingTolerance = 50f;
            // The polygon mode is changed for the edge draw and set back afterwards, for one face
            // selection or the other depending on whether face culling is enabled.
            Module1.glPolygonMode(0x408, 0x1b01);
            GlRenderingContext.RenderNurbsSurface(surface, 0x18791, null, block);
            if (rc.enableCullFace)
            {
                Module1.glPolygonMode(0x404, 0x1b02);
            }
            else
            {
                Module1.glPolygonMode(0x408, 0x1b02);
            }
            GlRenderingContext.nurbsSamplingTolerance = 50f;
            rc.popDisableLighting(enableLighting);
            return true;
        }

        /// <summary>
        /// A pen with alpha 0 draws nothing and returns false. Otherwise the pen's stipple and
        /// width apply to the edge draw, after which the line width goes back to 1 and two GL
        /// capabilities are disabled.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool RenderNurbsSurfaceEdge(GlRenderingContext rc, Ge3dNurbsSurface surface, GraphicsPen pen, IBlockClosure block)
        {
            Color color;
            if (pen.color.Alpha == 0)
            {
                return false;
            }
            GbGraphicsWork.GlLineStipple(pen);
            GbGraphicsWork.GlLineWidth(pen);
            GbColor color2 = pen.color;
            color = color2.ToColor();
            RenderNurbsSurfaceEdge(rc, surface, color, block);
            Module1.glLineWidth(1f);
            Module1.glDisable(0xb20);
            Module1.glDisable(0xb24);
            return true;
        }
        private List<Ge3dPoint[]> GetSampleCurves(double tol)
        {
            if (this.m_sampleCurves == null)
            {
                // Built only when the cache is empty. If the Ellano call yields null, the cache stays
                // null and null is returned.
                List<EllanoPolyline> list = this.asEllanoSurface().isoParametericCurves(4, tol);
                if (list != null)
                {
                    int count = list.Count;
                    this.m_sampleCurves = new List<Ge3dPoint[]>(count);
                    for (int i = 0; i < count; i++)
                    {
                        // Each Ellano polyline becomes one Ge3dPoint array, kept in the order
                        // Ellano returns them; insertKnot reads that order through index parity.
                        List<Ellano.EllanoPoint> points = list[i].points;
                        int num3 = points.Count;
                        Ge3dPoint[] pointArray = new Ge3dPoint[num3];
                        for (int j = 0; j < num3; j++)
                        {
                            pointArray[j] = new Ge3dPoint(points[j]);
                        }
                        this.m_sampleCurves.Add(pointArray);
                    }
                }
            }
            return this.m_sampleCurves;
        }

        /// <summary>
        /// Computes one texture coordinate per control point from chord lengths. numArray[i, c]
        /// sums the distances down column c from row 0 to row i + 1, and numArray2[i, k] sums the
        /// distances along row i from column 0 to column k + 1.
        /// </summary>
        private static Ge2dPoint[] ComputeTextureCoords(Ge3dNurbsSurface surface, GbTexture texture)
        {
            int length = surface.m_controlPoints.GetLength(0);
            int num2 = surface.m_controlPoints.GetLength(1);
            double[,] numArray = new double[length - 1, num2];
            double[,] numArray2 = new double[length, num2 - 1];
            for (int i = 0; i < length; i++)
            {
                double num4 = 0.0;
                double num5 = 0.0;
                Ge3dPoint point2 = surface.m_controlPoints[i, 0];
                Ge3dPoint point = new Ge3dPoint();
                bool flag = i != (length - 1);
                if (flag)
                {
                    point = surface.m_controlPoints[i + 1, 0];
                }
                // Each step adds the new segment to the previous running total. The last column's
                // segment in the u direction has no later step, so it is added when j reaches the
                // final column.
                for (int j = 1; j < num2; j++)
                {
                    Ge3dPoint startPoint = surface.m_controlPoints[i, j];
                    if (j != 1)
                    {
                        num5 = numArray2[i, j - 2];
                    }
                    numArray2[i, j - 1] = point2.distance(ref startPoint) + num5;
                    if (flag)
                    {
                        if (i != 0)
                        {
                            num4 = numArray[i - 1, j - 1];
                        }
                        numArray[i, j - 1] = point2.distance(ref point) + num4;
                        point = surface.m_controlPoints[i + 1, j];
                        if (j == (num2 - 1))
                        {
                            if (i != 0)
                            {
                                num4 = numArray[i - 1, j];
                            }
                            else
                            {
                                num4 = 0.0;
                            }
                            numArray[i, j] = startPoint.distance(ref point) + num4;
                        }
                    }
                    point2 = startPoint;
                }
            }
            // The s coordinate is the running u length at the point divided by its column's total,
            // and t is the same along the row; the first row and column get 0. For a column with
            // points at chord distances 0, 1 and 3, s is 0, 1/3 and 1. A total of 0 gives 0.
            List<Ge2dPoint> list = new List<Ge2dPoint>(num2 * length);
            Ge2dPoint rotatePoint = new Ge2dPoint(0.5, 0.5);
            // Coordinates are rotated about the texture centre (0.5, 0.5) by the texture's angle,
            // then flipped per axis when inverseS or inverseT is set. They are listed in the same
            // row-major order as getGripPoints.
            Ge2dMatrix matrix = Ge2dMatrix.Rotate(ref rotatePoint, texture.rotateRad);
            for (int k = 0; k < length; k++)
            {
                double num7;
                for (int n = 0; n < num2; n++)
                {
                    Ge2dPoint item = new Ge2dPoint();
                    if (k != 0)
                    {
                        num7 = numArray[length - 2, n];
                        if (num7 > 0.0)
                        {
                            item.x = numArray[k - 1, n] / num7;
                        }
                        else
                        {
                            item.x = 0.0;
                        }
                    }
                    if (n != 0)
                    {
                        num7 = numArray2[k, num2 - 2];
                        if (num7 > 0.0)
                        {
                            item.y = numArray2[k, n - 1] / num7;
                        }
                        else
                        {
                            item.y = 0.0;
                        }
                    }
                    item.transformBy(matrix);
                    if (texture.inverseS)
                    {
                        item.x = 1.0 - item.x;
                    }
                    if (texture.inverseT)
                    {
                        item.y = 1.0 - item.y;
                    }
                    list.Add(item);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Drops the cached polylines so the next GetSampleCurves call samples the surface again.
        /// </summary>
        internal void ClearSampleCache()
        {
            this.m_sampleCurves = null;
        }

        /// <summary>
        /// Throws InvalidDataException for negative counts. On a seekable stream it throws
        /// EndOfStreamException when rows * columns exceeds the remaining bytes divided by
        /// elementSize: 1000 by 1000 doubles need 8,000,000 bytes, so with 100 bytes left only 12
        /// fit and it throws. A non-seekable stream gets only the sign check.
        /// </summary>
        private static void CheckAvailable(BinaryReader reader, int rows, int columns, int elementSize)
        {
            if ((rows < 0) || (columns < 0))
            {
                throw new InvalidDataException();
            }
            Stream stream = reader.BaseStream;
            if (stream.CanSeek)
            {
                long available = Math.Max(0L, stream.Length - stream.Position) / elementSize;
                // The product is computed as a long, so large counts cannot overflow int.
                if (((long) rows * columns) > available)
                {
                    throw new EndOfStreamException();
                }
            }
        }

        /// <summary>
        /// Triangulates through asIndexedFaceSet with the material's texture, locks the texture
        /// coordinates on the result and hands it on; returns false when no face set is produced.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal override bool setSGTriangles(GlRenderingContext rc, GbGraphicsWork buffer, GbMaterial material, SGMeshHelperWrap meshHelper)
        {
            Ge3dIndexedFaceSet set = this.asIndexedFaceSet(buffer, rc.projection, material.texture, true, false);
            if (null != set)
            {
                set.lockTextureCoords = true;
                return set.setSGTriangles(rc, buffer, material, meshHelper);
            }
            return false;
        }
    }
}

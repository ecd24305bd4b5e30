/*
 * Represents a 3D rational B-spline surface: a control-point grid, a matching weight grid and one
 * knot object per direction. Its constructors mirror the non-rational B-spline surface, building
 * each EllanoBsplineKnot from degree, grid size along that direction and closed flag, with knots
 * and multiplicities, knots only, or neither, or taking ready-made knot objects; each also stores
 * the weights. Degrees come from the knot objects and counts from the control grid. It is already
 * its own rational B-spline form, so conversion returns the same instance.
 */
using System;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano3dRationalBsplineSurface : EllanoBoundedSurface
    {
        protected EllanoBsplineKnot m_uKnotData;
        protected EllanoBsplineKnot m_vKnotData;
        protected Ellano3dPoint[,] m_controlPoints;
        protected double[,] m_weights;


        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new Ellano3dRationalBsplineSurface Duplicate()
        {
            return (Ellano3dRationalBsplineSurface)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new Ellano3dRationalBsplineSurface clone()
        {
            // Shallow copy: the clone shares the point grid, the weight grid and both knot
            // objects.
            return (Ellano3dRationalBsplineSurface)this.MemberwiseClone();
        }

        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano3dRationalBsplineSurface(p);
        }

        public new static int Dimension()
        {
            return 3;
        }

        public static GhlType NameInGeometryType()
        {
            // Static counterpart of nameInGeometryType, so the type can be asked for without an
            // instance.
            return GhlType.E_ENE310_ENTITY_SURFACE_BASIS_SURFACE_RATIONAL_B_SPLINE_SURFACE_TYPE;
        }

        // override method
        public override int dimension()
        {
            return 3;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_SURFACE_BASIS_SURFACE_RATIONAL_B_SPLINE_SURFACE_TYPE;
        }

        public Ellano3dRationalBsplineSurface(int uDegree, [MarshalAs(UnmanagedType.U1)] Boolean uClosed,
                                           double[] uKnots, Int32[] uKnotMulti,
                                           int vDegree, [MarshalAs(UnmanagedType.U1)] Boolean vClosed, double[] vKnots, Int32[] vKnotMulti,
                                           Ellano3dPoint[,] controlPoints,
                                           double[,] weights)
        {
            // Knot counts are taken from the control grid, never from the weights, so a 6 x 5
            // point grid gives counts 6 and 5 whatever the weight grid's size; a null control grid
            // throws before any field is set.
            m_uKnotData = new EllanoBsplineKnot(uDegree, controlPoints.GetLength(0), uClosed, uKnots, uKnotMulti);
            m_vKnotData = new EllanoBsplineKnot(vDegree, controlPoints.GetLength(1), vClosed, vKnots, vKnotMulti);
            m_controlPoints = controlPoints;
            m_weights = weights;
        }

        public Ellano3dRationalBsplineSurface(int uDegree, [MarshalAs(UnmanagedType.U1)] Boolean uClosed,
                                           double[] uKnots,
                                           int vDegree, [MarshalAs(UnmanagedType.U1)] Boolean vClosed, double[] vKnots,
                                           Ellano3dPoint[,] controlPoints,
                                           double[,] weights)
        {
            m_uKnotData = new EllanoBsplineKnot(uDegree, controlPoints.GetLength(0), uClosed, uKnots);
            m_vKnotData = new EllanoBsplineKnot(vDegree, controlPoints.GetLength(1), vClosed, vKnots);
            m_controlPoints = controlPoints;
            m_weights = weights;
        }

        public Ellano3dRationalBsplineSurface(int uDegree, [MarshalAs(UnmanagedType.U1)] Boolean uClosed,
                                           int vDegree, [MarshalAs(UnmanagedType.U1)] Boolean vClosed,
                                           Ellano3dPoint[,] controlPoints,
                                           double[,] weights)
        {
            // With no knot values given, the knot vectors depend entirely on EllanoBsplineKnot's
            // three-argument constructor.
            m_uKnotData = new EllanoBsplineKnot(uDegree, controlPoints.GetLength(0), uClosed);
            m_vKnotData = new EllanoBsplineKnot(vDegree, controlPoints.GetLength(1), vClosed);
            m_controlPoints = controlPoints;
            m_weights = weights;
        }

        public Ellano3dRationalBsplineSurface(EllanoBsplineKnot uKnotData, EllanoBsplineKnot vKnotData,
                                           Ellano3dPoint[,] controlPoints, double[,] weights)
        {
            // Knot objects are stored as given; nothing checks that their counts match the grid.
            m_uKnotData = uKnotData;
            m_vKnotData = vKnotData;
            m_controlPoints = controlPoints;
            m_weights = weights;
        }

        protected Ellano3dRationalBsplineSurface()
        {

        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isRationalBsplineSurface()
        {
            return true;
        }

        /// <summary>
        /// PCurves_RationalBsplineSurface, ControlPoints
        /// </summary>
        public Ellano3dPoint[,] controlPoints
        {
            get
            {
                return m_controlPoints;
            }

            set
            {
                // Setting a new grid rebuilds neither knot object nor the weights, so all three
                // must be replaced together to stay consistent.
                m_controlPoints = value;
            }
        }

        public double[,] weights
        {
            get
            {
                return m_weights;
            }

            set
            {
                m_weights = value;
            }
        }

        /// <summary>
        /// PCurves_BsplineCurve, knotData
        /// </summary>
        public EllanoBsplineKnot uKnotData
        {
            get
            {
                return m_uKnotData;
            }

            set
            {
                // Swapping knot data changes uDegree at once, since the degree is read from it on
                // every call.
                m_uKnotData = value;
            }

        }

        public EllanoBsplineKnot vKnotData
        {
            get
            {
                return m_vKnotData;
            }

            set
            {
                m_vKnotData = value;
            }

        }

        public int uDegree
        {
            // Read from the knot data, so a null knot object throws here.
            get { return m_uKnotData.degree; }
        }

        public int vDegree
        {
            get { return m_vKnotData.degree; }
        }

        public int UControlPointCount
        {
            get { return m_controlPoints.GetLength(0); }
        }

        public int VControlPointCount
        {
            get { return m_controlPoints.GetLength(1); }
        }

        /// <summary>
        /// NURBS surface로 변환
        /// </summary>
        /// <returns></returns>
        public override Ellano3dRationalBsplineSurface asEllanoRationalBspline()
        {
            // Returns this same instance, not a copy, and skips the finiteness checks and
            // section-based conversion of the EllanoSurface version; changes made through the
            // result change this surface.
            return this;
        }

        public Ellano3dRationalBsplineSurface opened()
        {
            // Opens in u first, then in v, the same order as in Ellano3dBsplineSurface.opened.
            return this.uOpened().vOpened();
        }
    }
}

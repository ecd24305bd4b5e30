/*
 * Represents a 3D B-spline surface as a control-point grid plus one knot object per parameter
 * direction. Each constructor hands EllanoBsplineKnot the degree, the grid size along that
 * direction (GetLength(0) for u, GetLength(1) for v) and the closed flag, with explicit knots and
 * multiplicities, knots only, or neither; the last constructor takes ready-made knot objects.
 * Degrees are read back from the knot objects while point counts come from the grid, so the two
 * only agree as long as both are replaced together.
 */
using System;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano3dBsplineSurface : EllanoBoundedSurface
    {
        protected EllanoBsplineKnot m_uKnotData;
        protected EllanoBsplineKnot m_vKnotData;
        protected Ellano3dPoint[,] m_controlPoints;


        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new Ellano3dBsplineSurface Duplicate()
        {
            return (Ellano3dBsplineSurface)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new Ellano3dBsplineSurface clone()
        {
            // Shallow copy: the clone shares the control-point array and both knot objects with
            // the original.
            return (Ellano3dBsplineSurface)this.MemberwiseClone();
        }

        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano3dBsplineSurface(p);
        }

        public new static int Dimension()
        {
            return 3;
        }

        public static GhlType NameInGeometryType()
        {
            // Static counterpart of nameInGeometryType, usable without an instance; the two return
            // the same value.
            return GhlType.E_ENE310_ENTITY_SURFACE_BASIS_SURFACE_B_SPLINE_SURFACE_TYPE;
        }

        // override method
        public override int dimension()
        {
            return 3;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_SURFACE_BASIS_SURFACE_B_SPLINE_SURFACE_TYPE;
        }

        public Ellano3dBsplineSurface(int uDegree, [MarshalAs(UnmanagedType.U1)] Boolean uClosed,
                                   double[] uKnots, Int32[] uKnotMulti,
                                   int vDegree, [MarshalAs(UnmanagedType.U1)] Boolean vClosed, double[] vKnots, Int32[] vKnotMulti,
                                   Ellano3dPoint[,] controlPoints)
        {
            // A null grid throws here, before any field is set. Example: a 5 x 4 grid with uDegree
            // 3 and vDegree 2 passes count 5 to the u knot object and 4 to the v knot object.
            m_uKnotData = new EllanoBsplineKnot(uDegree, controlPoints.GetLength(0), uClosed, uKnots, uKnotMulti);
            m_vKnotData = new EllanoBsplineKnot(vDegree, controlPoints.GetLength(1), vClosed, vKnots, vKnotMulti);
            m_controlPoints = controlPoints;
        }
        
        public Ellano3dBsplineSurface(int uDegree, [MarshalAs(UnmanagedType.U1)] Boolean uClosed,
                                   double[] uKnots,
                                   int vDegree, [MarshalAs(UnmanagedType.U1)] Boolean vClosed, double[] vKnots,
                                   Ellano3dPoint[,] controlPoints)
        {
            m_uKnotData = new EllanoBsplineKnot(uDegree, controlPoints.GetLength(0), uClosed, uKnots);
            m_vKnotData = new EllanoBsplineKnot(vDegree, controlPoints.GetLength(1), vClosed, vKnots);
            m_controlPoints = controlPoints;
        }

        public Ellano3dBsplineSurface(int uDegree, [MarshalAs(UnmanagedType.U1)] Boolean uClosed,
                                   int vDegree, [MarshalAs(UnmanagedType.U1)] Boolean vClosed,
                                   Ellano3dPoint[,] controlPoints)
        {
            // No knots are given here; how they are produced is left to EllanoBsplineKnot.
            m_uKnotData = new EllanoBsplineKnot(uDegree, controlPoints.GetLength(0), uClosed);
            m_vKnotData = new EllanoBsplineKnot(vDegree, controlPoints.GetLength(1), vClosed);
            m_controlPoints = controlPoints;
        }
        
        /// <summary>
        /// No size check is made here: the knot objects are stored as given and are not tied to the
        /// grid's dimensions.
        /// </summary>
        public Ellano3dBsplineSurface(EllanoBsplineKnot uKnotData, EllanoBsplineKnot vKnotData,
                                   Ellano3dPoint[,] controlPoints)
        {
            m_uKnotData = uKnotData;
            m_vKnotData = vKnotData;
            m_controlPoints = controlPoints;
        }

        protected Ellano3dBsplineSurface()
        {

        }


        /// <summary>
        /// PCurves_BsplineSurface, Boolean isBsplineSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isBsplineSurface()
        {
            return true;
        }

        public Ellano3dPoint[,] controlPoints
        {
            get
            {
                return m_controlPoints;
            }

            set
            {
                // Assigning a new grid does not rebuild m_uKnotData or m_vKnotData, so a grid of a
                // different size must be paired with matching knot data set through uKnotData and
                // vKnotData.
                m_controlPoints = value;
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
                m_uKnotData = value;
            }
        }

        /// <summary>
        /// PCurves_BsplineCurve, knotData
        /// </summary>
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

        /// <summary>
        /// PCURVES_BsplineSurface, Int32 uDegree
        /// </summary>
        public int uDegree
        {
            // Unlike the Bezier surface, the degree comes from the knot data, not from the grid
            // size.
            get { return m_uKnotData.degree; }
        }

        /// <summary>
        /// PCURVES_BsplineSurface, Int32 vDegree
        /// </summary>
        public int vDegree
        {
            get { return m_vKnotData.degree; }
        }

        /// <summary>
        /// PCURVES_BsplineSurface, Int32 uUicp
        /// </summary>
        public int UControlPointCount
        {
            // Counts are the grid's first and second dimensions, independent of the knot data.
            get { return m_controlPoints.GetLength(0); }
        }

        /// <summary>
        /// PCURVES_BsplineSurface, Int32 vUicp
        /// </summary>
        public int VControlPointCount
        {
            get { return m_controlPoints.GetLength(1); }
        }

        /// <summary>
        /// PCURVES_BsplineSurface, opened()
        /// </summary>
        public Ellano3dBsplineSurface opened()
        {
            // u is opened first, and vOpened is called on the surface that uOpened returns, so the
            // result reflects both steps.
            return this.uOpened().vOpened();
        }

    }
}

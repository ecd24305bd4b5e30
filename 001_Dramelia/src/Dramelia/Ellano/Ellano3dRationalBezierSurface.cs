/*
 * Represents a 3D rational Bezier surface as a control-point grid and a weight grid indexed the
 * same way, u first and v second. Counts and degrees come from the control-point grid alone; the
 * weight grid is stored and returned but never compared with it, so its size is up to the caller.
 */
using System;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano3dRationalBezierSurface : EllanoBoundedSurface
    {
        protected Ellano3dPoint[,] m_controlPoints;
        protected double[,] m_weights;


        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new Ellano3dRationalBezierSurface Duplicate()
        {
            return (Ellano3dRationalBezierSurface)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new Ellano3dRationalBezierSurface clone()
        {
            // Shallow copy: both arrays are shared between the clone and the original.
            return (Ellano3dRationalBezierSurface)this.MemberwiseClone();
        }

        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano3dRationalBezierSurface(p);
        }

        public new static int Dimension()
        {
            return 3;
        }

        public static GhlType NameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_SURFACE_BASIS_SURFACE_RATIONAL_BEZIER_SURFACE_TYPE;
        }

        // override method
        public override int dimension()
        {
            return 3;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_SURFACE_BASIS_SURFACE_RATIONAL_BEZIER_SURFACE_TYPE;
        }

        public Ellano3dRationalBezierSurface(Ellano3dPoint[,] controlPoints, double[,] weights)
        {
            this.m_controlPoints = controlPoints;
            // Both arrays are kept by reference; a weight grid of another shape is accepted
            // without error.
            this.m_weights = weights;
        }

        protected Ellano3dRationalBezierSurface()
        {

        }


        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isRationalBezierSurface()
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
                // Replacing the weights does not touch the control points, so keep both grids the
                // same size.
                m_weights = value;
            }
        }

        public int UControlPointCount
        {
            get { return m_controlPoints.GetLength(0); }
        }

        public int VControlPointCount
        {
            get { return m_controlPoints.GetLength(1); }
        }

        public int uDegree
        {
            // Degree is count minus one, e.g. a 3 x 3 grid gives degree 2 in both directions; the
            // weights play no part.
            get { return m_controlPoints.GetLength(0) - 1; }
        }

        public int vDegree
        {
            get { return m_controlPoints.GetLength(1) - 1; }
        }

    }
}

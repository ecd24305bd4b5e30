/*
 * Represents a 3D Bezier surface held entirely as a rectangular grid of control points, with the
 * first array index running along u and the second along v. Counts and degrees are read from the
 * grid size on every call, so replacing the grid through controlPoints changes them at once. The
 * static members repeat the instance overrides so the type and dimension can be asked for without
 * an object.
 */
using System;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano3dBezierSurface : EllanoBoundedSurface
    {
        protected Ellano3dPoint[,] m_controlPoints;


        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new Ellano3dBezierSurface Duplicate()
        {
            return (Ellano3dBezierSurface)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new Ellano3dBezierSurface clone()
        {
            // MemberwiseClone copies field references, so the copy shares the same control-point
            // array as the original, and the constructor also keeps the caller's array without
            // copying it; writing a slot in one is seen by the others.
            return (Ellano3dBezierSurface)this.MemberwiseClone();
        }

        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano3dBezierSurface(p);
        }

        public new static int Dimension()
        {
            return 3;
        }

        public static GhlType NameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_SURFACE_BASIS_SURFACE_BEZIER_SURFACE_TYPE;
        }

        // override method
        public override int dimension()
        {
            return 3;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_SURFACE_BASIS_SURFACE_BEZIER_SURFACE_TYPE;
        }



        public Ellano3dBezierSurface(Ellano3dPoint[,] points)
        {
            this.m_controlPoints = points;
        }

        protected Ellano3dBezierSurface()
        {

        }


        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isBezierSurface()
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
            // Degree is count minus one: a 4 x 3 grid gives uDegree 3 and vDegree 2; a null grid
            // throws here and in the count getters.
            get { return m_controlPoints.GetLength(0) - 1; }
        }

        public int vDegree
        {
            get { return m_controlPoints.GetLength(1) - 1; }
        }

    }
}

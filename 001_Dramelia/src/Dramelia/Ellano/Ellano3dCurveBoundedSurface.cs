/*
 * Represents a 3D surface bounded by curves: a basis surface, one outer boundary and a list of
 * inner boundaries, the boundaries kept as 2D composite curves. The constructor and setters store
 * the given objects by reference with no checks, so a null or empty inner list is accepted.
 * Periodicity is not computed here but forwarded to the basis surface, so those two queries need a
 * basis surface to be set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano3dCurveBoundedSurface : EllanoBoundedSurface
    {

        protected EllanoSurface m_basisSurface;
        protected Ellano2dCompositeCurve m_outerBoundary;

        protected List<Ellano2dCompositeCurve> m_innerBoundaries;

        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new Ellano3dCurveBoundedSurface Duplicate()
        {
            return (Ellano3dCurveBoundedSurface)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new Ellano3dCurveBoundedSurface clone()
        {
            // Shallow copy: the clone shares the basis surface, the outer boundary and the same
            // List object, so adding an inner boundary to one adds it to the other.
            return (Ellano3dCurveBoundedSurface)this.MemberwiseClone();
        }

        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano3dCurveBoundedSurface(p);
        }

        public new static int Dimension()
        {
            return 3;
        }

        public new static GhlType NameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_SURFACE_CURVE_BOUNDED_SURFACE_TYPE;
        }

        // override method
        public override int dimension()
        {
            return 3;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_SURFACE_CURVE_BOUNDED_SURFACE_TYPE;
        }

        public Ellano3dCurveBoundedSurface(EllanoSurface basisSurface,
                                                   Ellano2dCompositeCurve outerBoundary, List<Ellano2dCompositeCurve> innerBoundaries)
        {
            m_basisSurface = basisSurface;
            m_outerBoundary = outerBoundary;
            // The list passed in is kept, not copied; later changes the caller makes to it show up
            // in this surface.
            m_innerBoundaries = innerBoundaries;
        }

        protected Ellano3dCurveBoundedSurface()
        {

        }


        /// <summary>
        /// PCURVES_CurveBoundedSurface, Boolean isCurveBoundedSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isCurveBoundedSurface()
        {
            return true;
        }

        /// <summary>
        /// PCURVES_CurveBoundedSurface, Surface basisSurface
        /// </summary>
        public EllanoSurface basisSurface
        {
            get
            {
                return m_basisSurface;

            }

            set
            {
                // Setting a different basis surface changes the periodicity answers immediately,
                // since they are read from it on every call.
                m_basisSurface = value;

            }
        }

        /// <summary>
        /// PCURVES_CurveBoundedSurface, innerBoundaries
        /// </summary>
        public List<Ellano2dCompositeCurve> innerBoundaries
        {
            get
            {
                return m_innerBoundaries;

            }

            set
            {
                // Replacing the list swaps the reference; the old list is left untouched.
                m_innerBoundaries = value;

            }
        }

        /// <summary>
        /// PCURVES_CurveBoundedSurface, Curve outerBoundary
        /// </summary>
        public Ellano2dCompositeCurve outerBoundary
        {
            get
            {
                return m_outerBoundary;

            }

            set
            {
                m_outerBoundary = value;

            }
        }

        /// <summary>
        /// PCurves_CurveBoundedSurface, Boolean isUPeriodic()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isUPeriodic()
        {
            // Delegates to the basis surface, so the answer follows that surface rather than this
            // surface's own parameter domain; a null basis surface throws.
            return m_basisSurface.isUPeriodic();
        }

        /// <summary>
        /// PCurves_CurveBoundedSurface, Boolean isVPeriodic()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isVPeriodic()
        {
            // Same delegation for v as for u above.
            return m_basisSurface.isVPeriodic();
        }

    }
}

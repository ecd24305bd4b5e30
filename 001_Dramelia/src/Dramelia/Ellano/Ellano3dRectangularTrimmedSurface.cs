/*
 * Represents a surface as a reference to a basis surface together with four parameter values u1,
 * v1, u2 and v2, all readable and writable through properties. The type reports dimension 3 and
 * the GhlType.eTRIM_SrfOf3D_Spc tag in two ways: through static methods, for use without an
 * instance, and through instance overrides. Both pairs return the same constants and must be kept
 * in step. Neither the constructor nor the setters check how u1 relates to u2 or v1 to v2.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano3dRectangularTrimmedSurface : EllanoBoundedSurface
    {
        protected EllanoSurface m_basisSurface;
        protected double m_u1;
        protected double m_v1;
        protected double m_u2;
        protected double m_v2;

        public new Ellano3dRectangularTrimmedSurface Duplicate()
        {
            return (Ellano3dRectangularTrimmedSurface)Clone();
        }

        /// <summary>
        /// Shallow copy: the four doubles are copied, but the copy refers to the same basis surface
        /// object as the original.
        /// </summary>
        public new Ellano3dRectangularTrimmedSurface clone()
        {
            return (Ellano3dRectangularTrimmedSurface)MemberwiseClone();
        }

        /// <summary>
        /// Static factory that wraps the native pointer p in a new instance and returns it typed as
        /// EllanoGeometry.
        /// </summary>
        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return (new Ellano3dRectangularTrimmedSurface(p));
        }

        public new static int Dimension()
        {
            return (3);
        }

        public new static GhlType NameInGeometryType()
        {
            return (GhlType.eTRIM_SrfOf3D_Spc);
        }

        public override int dimension()
        {
            return (3);
        }

        public override GhlType nameInGeometryType()
        {
            return (GhlType.eTRIM_SrfOf3D_Spc);
        }

        public Ellano3dRectangularTrimmedSurface(EllanoSurface basisSurface, double u1, double v1, double u2, double v2)
        {
            m_basisSurface = basisSurface;
            m_u1 = u1;
            m_v1 = v1;
            m_u2 = u2;
            m_v2 = v2;
        }

        /// <summary>
        /// Leaves the basis surface null and all four parameters at zero until they are set through
        /// the properties.
        /// </summary>
        protected Ellano3dRectangularTrimmedSurface()
        {
            m_u1 = 0d;
            m_v1 = 0d;
            m_u2 = 0d;
            m_v2 = 0d;
        }

        public override Boolean isRectangularTrimmedSurface()
        {
            return (true);
        }

        public EllanoSurface basisSurface
        {
            get { return m_basisSurface; }
            set { m_basisSurface = value; }
        }

        public double u1
        {
            get { return m_u1; }
            set { m_u1 = value; }
        }

        public double u2
        {
            get { return m_u2; }
            set { m_u2 = value; }
        }

        public double v1
        {
            get { return m_v1; }
            set { m_v1 = value; }
        }

        public double v2
        {
            get { return m_v2; }
            set { m_v2 = value; }
        }
    }
}

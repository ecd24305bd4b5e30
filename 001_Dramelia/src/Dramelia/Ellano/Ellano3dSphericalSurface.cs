/*
 * Describes a sphere by a placement, held in the inherited m_position field, and a radius. It
 * reports dimension 3 and the GhlType.eTRIM_SphericalSrf_Spc tag both statically and per instance.
 * No constructor or setter checks the radius.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano3dSphericalSurface : EllanoElementarySurface
    {
        protected double m_radius;

        public new Ellano3dSphericalSurface Duplicate()
        {
            return (Ellano3dSphericalSurface)Clone();
        }

        public new Ellano3dSphericalSurface clone()
        {
            // Shallow copy: the copy shares the same placement object.
            return (Ellano3dSphericalSurface)MemberwiseClone();
        }

        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return (new Ellano3dSphericalSurface(p));
        }

        public new static int Dimension()
        {
            return (3);
        }

        public new static GhlType NameInGeometryType()
        {
            return (GhlType.eTRIM_SphericalSrf_Spc);
        }

        public override int dimension()
        {
            return (3);
        }

        public override GhlType nameInGeometryType()
        {
            return (GhlType.eTRIM_SphericalSrf_Spc);
        }

        /// <summary>
        /// Builds a new Ellano3dAxis2Placement from the three points instead of taking one from the
        /// caller.
        /// </summary>
        public Ellano3dSphericalSurface(Ellano3dPoint location, Ellano3dPoint axis, Ellano3dPoint refDirection, double radius)
        {
            m_position = new Ellano3dAxis2Placement(location, axis, refDirection);
            m_radius = radius;
        }

        /// <summary>
        /// Keeps the caller's placement object, so later changes to it reach this surface.
        /// </summary>
        public Ellano3dSphericalSurface(Ellano3dAxis2Placement position, double radius)
        {
            m_position = position;
            m_radius = radius;
        }

        /// <summary>
        /// The radius starts at zero and the placement is left unset.
        /// </summary>
        protected Ellano3dSphericalSurface()
        {
            m_radius = 0d;
        }

        public override Boolean isSphericalSurface()
        {
            return (true);
        }

        public double radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }
    }
}

/*
 * Represents a 3D conical surface as an axis placement (the m_position field inherited from
 * EllanoElementarySurface) plus a radius and a semi-angle. One constructor takes an existing
 * placement, the other builds one from a location, an axis and a reference direction; the
 * protected one sets both numbers to zero. Radius and semi-angle are plain fields with no range
 * checks on set.
 */
using System;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano3dConicalSurface : EllanoElementarySurface
    {
        protected double m_radius;
        protected double m_semiAngle;

        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new Ellano3dConicalSurface Duplicate()
        {
            return (Ellano3dConicalSurface)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new Ellano3dConicalSurface clone()
        {
            // Shallow copy: the clone shares the same Ellano3dAxis2Placement object, so changing
            // the placement through one surface affects the other; the two doubles are copied by
            // value.
            return (Ellano3dConicalSurface)this.MemberwiseClone();
        }

        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano3dConicalSurface(p);
        }

        public new static int Dimension()
        {
            return 3;
        }

        public static GhlType NameInGeometryType()
        {
            // Reports the cone entity type; nameInGeometryType returns the same value for
            // instances.
            return GhlType.E_ENE310_ENTITY_GEOMETRIC_ELEMENT_CONE_TYPE;
        }

        // override method
        public override int dimension()
        {
            return 3;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_GEOMETRIC_ELEMENT_CONE_TYPE;
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="position">2축 위치(응용평면)</param>
        /// <param name="radius"></param>
        /// <param name="semiAngle"></param>
        public Ellano3dConicalSurface(Ellano3dAxis2Placement position, double radius, double semiAngle)
        {
            // The placement is stored by reference, not copied.
            this.m_position = position;
            this.m_radius = radius;
            this.m_semiAngle = semiAngle;
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="location">location of plane</param>
        /// <param name="axis">plane's axis</param>
        /// <param name="refDirection">reference direction</param>
        /// <param name="radius"></param>
        /// <param name="semiAngle"></param>
        public Ellano3dConicalSurface(Ellano3dPoint location, Ellano3dPoint axis, Ellano3dPoint refDirection,
                                         double radius, double semiAngle)
        {
            // A new placement is created here, so unlike the other constructor the surface holds a
            // placement no caller shares.
            this.m_position = new Ellano3dAxis2Placement(location, axis, refDirection);
            this.m_radius = radius;
            this.m_semiAngle = semiAngle;
        }
        
        protected Ellano3dConicalSurface()
        {
            // Explicit zeros, the same as the default field values; m_position is not set here.
            this.m_radius = 0.0;
            this.m_semiAngle = 0.0;
        }


        /// <summary>
        /// PCURVES_Surface, Boolean isconicalSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isConicalSurface()
        {
            return true;
        }

        /// <summary>
        /// PCURVES_Quadric, radius
        /// </summary>
        public double radius
        {
            get
            {
                return m_radius;

            }

            set
            {
                // Any value is accepted, including zero or negative.
                m_radius = value;

            }

        }

        /// <summary>
        /// 원뿔의 측면 각도
        /// </summary>
        public double semiAngle
        {
            get
            {
                return m_semiAngle;

            }

            set
            {
                // No range check; the value is stored as given with no unit conversion.
                m_semiAngle = value;

            }
        }

    }
}

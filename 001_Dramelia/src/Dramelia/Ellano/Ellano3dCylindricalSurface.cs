using System;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano3dCylindricalSurface : EllanoElementarySurface
    {
        protected double m_radius;

        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new Ellano3dCylindricalSurface Duplicate()
        {
            return (Ellano3dCylindricalSurface)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new Ellano3dCylindricalSurface clone()
        {
            return (Ellano3dCylindricalSurface)this.MemberwiseClone();
        }

        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano3dCylindricalSurface(p);
        }

        public new static int Dimension()
        {
            return 3;
        }

        public static GhlType NameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_GEOMETRIC_ELEMENT_CYLINDER_TYPE;
        }

        // override method
        public override int dimension()
        {
            return 3;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_GEOMETRIC_ELEMENT_CYLINDER_TYPE;
        }

        /// <summary>
        /// construct by vectors 생성자
        /// </summary>
        /// <param name="location">location of plane</param>
        /// <param name="axis">plane's axis</param>
        /// <param name="refDirection">reference direction</param>
        /// <param name="radius"></param>
        public Ellano3dCylindricalSurface(Ellano3dPoint location, Ellano3dPoint axis, Ellano3dPoint refDirection, double radius)
        {
            this.m_position = new Ellano3dAxis2Placement(location, axis, refDirection);
            // Stored as given, with no check on sign or zero.
            this.m_radius = radius;
        }

        /// <summary>
        /// construct by Ellano3dAxis2Placement and radius 생성자
        /// </summary>
        /// <param name="position">2축 위치(응용평면)</param>
        /// <param name="radius"></param>
        public Ellano3dCylindricalSurface(Ellano3dAxis2Placement position, double radius)
        {
            this.m_position = position;
            this.m_radius = radius;
        }

        protected Ellano3dCylindricalSurface()
        {
            // Zero until the caller sets the radius property.
            this.m_radius = 0.0;
        }



        /// <summary>
        /// PCURVES_Surface, Boolean isCylindricalSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isCylindricalSurface()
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
                m_radius = value;

            }

        }

    }
}

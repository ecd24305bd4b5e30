/*
 * Represents a 3D plane whose only data is the axis placement inherited from
 * EllanoElementarySurface. Its native form is that placement: the IntPtr constructor wraps the
 * pointer as an Ellano3dAxis2Placement, ghlGeometry hands back the placement's native geometry,
 * and the reported entity type is the axis-placement type rather than a separate plane type.
 */
using System;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class Ellano3dPlane : EllanoElementarySurface
    {
        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new Ellano3dPlane Duplicate()
        {
            return (Ellano3dPlane)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new Ellano3dPlane clone()
        {
            // Shallow copy: the clone and the original share one placement object.
            return (Ellano3dPlane)this.MemberwiseClone();
        }

        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano3dPlane(p);
        }

        public new static int Dimension()
        {
            return 3;
        }

        public static GhlType NameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_GEOMETRIC_ELEMENT_AXIS_2PLACE_TYPE;
        }

        // override method
        public override int dimension()
        {
            return 3;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_GEOMETRIC_ELEMENT_AXIS_2PLACE_TYPE;
        }
        
        public Ellano3dPlane(IntPtr p)
        {
            // FromGhl reaches this constructor, so a native axis-placement pointer is all that is
            // needed to build a plane.
            this.m_position = new Ellano3dAxis2Placement(p);
        }

        /// <summary>
        /// construct by vectors
        /// </summary>
        public Ellano3dPlane(Ellano3dPoint location, Ellano3dPoint axis, Ellano3dPoint refDirection)
        {
            this.m_position = new Ellano3dAxis2Placement(location, axis, refDirection);
        }

        public Ellano3dPlane(Ellano3dAxis2Placement placement)
        {
            this.m_position = placement;
        }

        protected Ellano3dPlane()
        {

        }

        

        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isPlane()
        {
            return true;
        }

        /// <summary>
        /// Return native geometry of position(A2P)
        /// </summary>
        /// <returns></returns>
        public override IntPtr ghlGeometry()
        {
            // Callers get the same pointer they would get from position.ghlGeometry().
            return this.m_position.ghlGeometry();
        }
    }
}

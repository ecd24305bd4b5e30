using System;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    ///<summary>Surface</summary> 
    public abstract class EllanoElementarySurface : EllanoSurface
    {
        /// <summary>
        /// Axis placement shared by the elementary surfaces. Subclasses set it in their
        /// constructors, and Ellano3dPlane uses it as its native geometry.
        /// </summary>
        protected Ellano3dAxis2Placement m_position;


        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new EllanoElementarySurface Duplicate()
        {
            return (EllanoElementarySurface)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new EllanoElementarySurface clone()
        {
            // Shallow copy: the position object is shared with the source.
            return (EllanoElementarySurface)this.MemberwiseClone();
        }

        protected EllanoElementarySurface()
        {

        }

        /// <summary>
        /// PCURVES_Surface, Boolean isElementarySurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isElementarySurface()
        {
            return true;
        }

        /// <summary>
        /// PCURVES_Quadric, position
        /// </summary>
        public Ellano3dAxis2Placement position
        {
            get
            {
                return m_position;
            }

            set
            {
                m_position = value;

            }
        }
    }
}

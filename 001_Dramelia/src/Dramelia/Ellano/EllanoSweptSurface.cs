using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    ///<summary>Surface</summary> 
    public abstract class EllanoSweptSurface : EllanoSurface
    {
        /// <summary>
        /// Curve that gets swept to form the surface. It is reachable through sweptCurve, and a
        /// shallow clone shares it.
        /// </summary>
        protected EllanoCurve m_sweptCurve;


        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new EllanoSweptSurface Duplicate()
        {
            return (EllanoSweptSurface)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new EllanoSweptSurface clone()
        {
            return (EllanoSweptSurface)this.MemberwiseClone();
        }

        protected EllanoSweptSurface()
        {

        }

        /// <summary>
        /// PCurves_SweptSurface, Boolean isSweptSurface()
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override Boolean isSweptSurface()
        {
            return true;
        }

        /// <summary>
        /// PCurves_SweptSurface, Curve sweptCurve
        /// </summary>
        public EllanoCurve sweptCurve
        {
            get
            {
                return m_sweptCurve;
            }

            set
            {
                m_sweptCurve = value;
            }

        }

        /// <summary>
        /// PCurves_SweptSurface, intersectionsWith(Entity entity, EntityParam param)
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="makeParamA"></param>
        /// <param name="makeParamB"></param>
        /// <returns></returns>
        public override List<EllanoGeometry> intersectionsWith(EllanoGeometry entity, [MarshalAs(UnmanagedType.U1)] Boolean makeParamA, [MarshalAs(UnmanagedType.U1)] Boolean makeParamB)
        {
            // Every swept surface throws here. Because EllanoSurface.projectionsWith calls
            // intersectionsWith, projectionsWith also throws on a swept surface unless a subclass
            // overrides this.
            throw (new Exception("ShouldNotImplement"));
        }

    }
}

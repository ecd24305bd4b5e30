using System;

namespace Dramelia.Ellano
{
    /// <summary>
    /// 3차원 트림 커브
    /// <para>3D Trimmed Curve</para>
    /// </summary>
    public partial class Ellano3dTrimmedCurve : EllanoTrimmedCurve
    {
        /// <summary>
        /// 현재 객체 복사본 반환
        /// </summary>
        /// <returns></returns>
        public new Ellano3dTrimmedCurve Duplicate()
        {
            // Duplicate goes through Clone, while clone below only copies fields, so reference
            // members stay shared with this instance.
            return (Ellano3dTrimmedCurve)this.Clone();
        }

        /// <summary>
        /// 재할당 없이 값만 할당
        /// </summary>
        /// <returns></returns>
        public new Ellano3dTrimmedCurve clone()
        {
            // MemberwiseClone is shallow: the curve and trimming section are the same objects as
            // in the source.
            return (Ellano3dTrimmedCurve)this.MemberwiseClone();
        }

        // static method
        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano3dTrimmedCurve(p);
        }

        /// <summary>
        /// Static counterpart of dimension(), callable without an instance; both always give 3 for
        /// this class.
        /// </summary>
        public new static int Dimension()
        {
            return 3;
        }

        /// <summary>
        /// Static counterpart of nameInGeometryType(); the two must stay equal so lookup by type
        /// and by instance agree.
        /// </summary>
        public static GhlType NameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_CURVE_TRIMMED_SIMPLE_TYPE;
        }

        // override method
        public override int dimension()
        {
            return 3;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.E_ENE310_ENTITY_CURVE_TRIMMED_SIMPLE_TYPE;
        }

        /// <summary>
        /// 트림닝섹션 형식을 사용한 생성자
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="trimmingSection"></param>
        public Ellano3dTrimmedCurve(EllanoCurve curve, EllanoParameterSection trimmingSection)
        {
            m_curve = curve;
            m_trimmingSection = trimmingSection;
        }

        protected Ellano3dTrimmedCurve()
        {

        }

        /// <summary>
        /// 시작과 끝 parameter를 통해 생성
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public static Ellano3dTrimmedCurve StartEnd(EllanoCurve curve, double start, double end)
        {

            // The section is stored as a start plus a length, so end is turned into end - start.
            // For example, start 2 and end 5 give a length of 3; an end below start gives a
            // negative length.
            EllanoParameterSection m_trimmingSection = new EllanoParameterSection(start, end - start);

            return new Ellano3dTrimmedCurve(curve, m_trimmingSection);
        }

        /// <summary>
        /// 시작 parameter와 구간 길이로 현재 객체 생성
        /// </summary>
        /// <param name="curve"></param>
        /// <param name="start"></param>
        /// <param name="increase"></param>
        /// <returns></returns>
        public static Ellano3dTrimmedCurve StartIncrease(EllanoCurve curve, double start, double increase)
        {
            // The increase is passed through unchanged as the section length.
            EllanoParameterSection m_trimmingSection = new EllanoParameterSection(start, increase);

            return new Ellano3dTrimmedCurve(curve, m_trimmingSection);
        }



        /// <summary>
        /// 도메인이 단순화된 트림 커브 반환
        /// </summary>
        /// <returns></returns>
        public override EllanoTrimmedCurve asSimple()
        {
            unsafe
            {
                SurfaceHandle* pDomainSimplifiedGeometry;

                SurfaceHandle* pN310;
                // The native geometry built from this curve is closed on line 126 after use.
                IntPtr p310 = this.ghlGeometry();
                pN310 = (SurfaceHandle*)p310.ToPointer();
                // The simplified geometry is a separate native object and is released on line 127.
                pDomainSimplifiedGeometry = EngineNative.e707_g1_kjopoint_get_domain_simplified_geometry(pN310);

                IntPtr pIntr = new IntPtr(pDomainSimplifiedGeometry);

                // The wrapper is built before both native handles are closed, so it must take what
                // it needs from the handle while it is still open.
                Ellano3dTrimmedCurve p = new Ellano3dTrimmedCurve(pIntr);

                EngineNative.e707_close_basic_geometry(pN310);
                EngineNative.e707_close_basic_geometry(pDomainSimplifiedGeometry);

                return p;

            }
        }

    }
}

/*
 * Describes a surface swept by moving a curve, held in the inherited m_sweptCurve field, along an
 * extrusion vector. It reports dimension 3 and the GhlType.eTRIM_SrfOfLinearEx_Spc tag both
 * statically and per instance.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano3dSurfaceOfLinearExtrusion : EllanoSweptSurface
    {
        protected Ellano3dPoint m_extrusionAxis;

        public new Ellano3dSurfaceOfLinearExtrusion Duplicate()
        {
            return (Ellano3dSurfaceOfLinearExtrusion)Clone();
        }

        public new Ellano3dSurfaceOfLinearExtrusion clone()
        {
            // Shallow copy: the copy shares the curve and extrusion vector objects with the
            // original.
            return (Ellano3dSurfaceOfLinearExtrusion)MemberwiseClone();
        }

        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return (new Ellano3dSurfaceOfLinearExtrusion(p));
        }

        public new static int Dimension()
        {
            return (3);
        }

        public new static GhlType NameInGeometryType()
        {
            return (GhlType.eTRIM_SrfOfLinearEx_Spc);
        }

        public override int dimension()
        {
            return (3);
        }

        public override GhlType nameInGeometryType()
        {
            return (GhlType.eTRIM_SrfOfLinearEx_Spc);
        }

        /// <summary>
        /// Stores both arguments by reference without checking them, so a zero or null vector is
        /// accepted.
        /// </summary>
        public Ellano3dSurfaceOfLinearExtrusion(EllanoCurve curve, Ellano3dPoint vector)
        {
            m_sweptCurve = curve;
            m_extrusionAxis = vector;
        }

        /// <summary>
        /// The curve and extrusion axis stay unset until they are assigned.
        /// </summary>
        protected Ellano3dSurfaceOfLinearExtrusion()
        {
        }

        public override bool isSurfaceOfLinearExtrusion()
        {
            return (true);
        }

        public Ellano3dPoint extrusionAxis
        {
            get { return m_extrusionAxis; }
            set { m_extrusionAxis = value; }
        }
    }
}

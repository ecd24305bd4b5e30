/*
 * Describes a surface swept by a curve, held in the inherited m_sweptCurve field, about an axis
 * line. It reports dimension 3 and the GhlType.eTRIM_SrfOfRevolution_Spc tag both statically and
 * per instance.
 */
using System;

namespace Dramelia.Ellano
{
    public partial class Ellano3dSurfaceOfRevolution : EllanoSweptSurface
    {
        protected Ellano3dLine m_axisLine;

        public new Ellano3dSurfaceOfRevolution Duplicate()
        {
            return (Ellano3dSurfaceOfRevolution)Clone();
        }

        public new Ellano3dSurfaceOfRevolution clone()
        {
            // Shallow copy: the copy shares the curve and axis line objects with the original.
            return (Ellano3dSurfaceOfRevolution)MemberwiseClone();
        }

        public new static EllanoGeometry FromGhl(IntPtr p)
        {
            return (new Ellano3dSurfaceOfRevolution(p));
        }

        public new static int Dimension()
        {
            return (3);
        }

        public new static GhlType NameInGeometryType()
        {
            return (GhlType.eTRIM_SrfOfRevolution_Spc);
        }

        public override int dimension()
        {
            return (3);
        }

        public override GhlType nameInGeometryType()
        {
            return (GhlType.eTRIM_SrfOfRevolution_Spc);
        }

        /// <summary>
        /// Builds a new axis line from the point and vector instead of taking one from the caller.
        /// </summary>
        public Ellano3dSurfaceOfRevolution(EllanoCurve curve, Ellano3dPoint point, Ellano3dPoint vector)
        {
            m_sweptCurve = curve;
            m_axisLine = new Ellano3dLine(point, vector);
        }

        /// <summary>
        /// Keeps the caller's line object, so later changes to it reach this surface.
        /// </summary>
        public Ellano3dSurfaceOfRevolution(EllanoCurve curve, Ellano3dLine line)
        {
            m_sweptCurve = curve;
            m_axisLine = line;
        }

        /// <summary>
        /// The curve and axis line stay unset until they are assigned.
        /// </summary>
        protected Ellano3dSurfaceOfRevolution()
        {
        }

        public override bool isSurfaceOfRevolution()
        {
            return (true);
        }

        public Ellano3dLine axisLine
        {
            get { return m_axisLine; }
            set { m_axisLine = value; }
        }
    }
}

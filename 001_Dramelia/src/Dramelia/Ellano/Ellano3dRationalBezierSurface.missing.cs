using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dRationalBezierSurface
    {
        public Ellano3dRationalBezierSurface(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            return new EllanoUVParameterDomain(new EllanoParameterDomain(true, false, new EllanoParameterSection(0.0, 1.0)), new EllanoParameterDomain(true, false, new EllanoParameterSection(0.0, 1.0)));
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            double[] p = nurbs().eval(uParameter, vParameter);
            return new Ellano3dPoint(p[0], p[1], p[2]);
        }

        EllanoNurbsSurface m_nurbs;
        object m_nurbsKey;

        EllanoNurbsSurface nurbs()
        {
            object key = Tuple.Create<object, object>(m_controlPoints, m_weights);
            if (m_nurbs != null && key.Equals(m_nurbsKey))
                return m_nurbs;
            m_nurbsKey = key;
            int nu = m_controlPoints.GetLength(0), nv = m_controlPoints.GetLength(1);
            return m_nurbs = EllanoNurbsSurface.From(new EllanoBsplineKnot(nu - 1, nu, false), new EllanoBsplineKnot(nv - 1, nv, false), m_controlPoints, m_weights);
        }

        internal override EllanoNurbsSurface toNurbs(EllanoParameterSection uSection, EllanoParameterSection vSection)
        {
            return nurbs().map(0, c => c.sub(uSection)).map(1, c => c.sub(vSection));
        }
    }
}

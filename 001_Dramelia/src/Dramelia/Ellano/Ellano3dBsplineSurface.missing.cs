using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dBsplineSurface
    {
        EllanoNurbsSurface m_nurbs;
        object m_nurbsKey;

        public Ellano3dBsplineSurface(IntPtr p)
        {
            fromGhl(p);
        }

        internal EllanoNurbsSurface nurbs()
        {
            object key = Tuple.Create<object, object, object, object>(m_uKnotData, m_vKnotData, m_controlPoints, null);
            if (m_nurbs == null || !key.Equals(m_nurbsKey))
            {
                m_nurbs = EllanoNurbsSurface.From(m_uKnotData, m_vKnotData, m_controlPoints, null);
                m_nurbsKey = key;
            }
            return m_nurbs;
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            EllanoNurbsSurface n = nurbs();
            return new EllanoUVParameterDomain(new EllanoParameterDomain(true, m_uKnotData.closed, new EllanoParameterSection(n.u0, n.u1 - n.u0)),
                new EllanoParameterDomain(true, m_vKnotData.closed, new EllanoParameterSection(n.v0, n.v1 - n.v0)));
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            EllanoNurbsSurface n = nurbs();
            double[] p = n.eval(wrap(uParameter, n.u0, n.u1, m_uKnotData.closed), wrap(vParameter, n.v0, n.v1, m_vKnotData.closed));
            return new Ellano3dPoint(p[0], p[1], p[2]);
        }

        static double wrap(double t, double a, double b, bool closed)
        {
            if (!closed || (t >= a && t <= b))
                return t;
            double r = (t - a) % (b - a);
            return a + (r < 0.0 ? r + (b - a) : r);
        }

        internal override EllanoNurbsSurface toNurbs(EllanoParameterSection uSection, EllanoParameterSection vSection)
        {
            return nurbs().map(0, c => c.sub(uSection)).map(1, c => c.sub(vSection));
        }

        /// <summary>The surface with an open (clamped) knot vector in u.</summary>
        public Ellano3dBsplineSurface uOpened()
        {
            EllanoNurbsSurface n = nurbs();
            return (Ellano3dBsplineSurface)n.map(0, c => c.sub(n.u0, n.u1)).toSurface(false);
        }

        /// <summary>The surface with an open (clamped) knot vector in v.</summary>
        public Ellano3dBsplineSurface vOpened()
        {
            EllanoNurbsSurface n = nurbs();
            return (Ellano3dBsplineSurface)n.map(1, c => c.sub(n.v0, n.v1)).toSurface(false);
        }

        /// <summary>The surface with its u direction run backwards (its normal turned over).</summary>
        public Ellano3dBsplineSurface reverse()
        {
            EllanoNurbsSurface n = nurbs();
            if (m_uKnotData.closed)
                n = n.map(0, c => c.sub(n.u0, n.u1));
            return (Ellano3dBsplineSurface)n.map(0, c => c.reverse()).toSurface(false);
        }

        /// <summary>The surface with a knot inserted in u (direction 0) or v (direction 1); null outside the domain.</summary>
        public Ellano3dBsplineSurface insertKnot(double knot, int direction)
        {
            EllanoNurbsSurface n = nurbs();
            if (direction == 0 ? (knot <= n.u0 || knot >= n.u1) : (knot <= n.v0 || knot >= n.v1))
                return null;
            if (direction == 0 && m_uKnotData.closed)
                n = n.map(0, c => c.sub(n.u0, n.u1));
            if (direction != 0 && m_vKnotData.closed)
                n = n.map(1, c => c.sub(n.v0, n.v1));
            return (Ellano3dBsplineSurface)n.map(direction == 0 ? 0 : 1, c => c.insert(knot)).toSurface(false);
        }

        /// <summary>Points of the surface on a grid fine enough to stay within tol of it.</summary>
        public Ellano3dPoint[,] grid(double tol)
        {
            return nurbs().grid(tol);
        }

        /// <summary>The curve at u = parameter (direction 0) or v = parameter (direction 1).</summary>
        public EllanoCurve isoParametericCurve(int direction, double parameter)
        {
            return nurbs().iso(direction, parameter).toCurve(3, false);
        }
    }
}

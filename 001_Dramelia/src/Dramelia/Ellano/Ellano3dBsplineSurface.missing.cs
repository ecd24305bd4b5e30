using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dBsplineSurface
    {
        public Ellano3dBsplineSurface(IntPtr p)
        {
            fromGhl(p);
        }

        internal override EllanoNurbsSurface nurbs()
        {
            return cachedNurbs(m_uKnotData, m_vKnotData, m_controlPoints, null, () => EllanoNurbsSurface.From(m_uKnotData, m_vKnotData, m_controlPoints, null));
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            return knotDomain(m_uKnotData, m_vKnotData);
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            return nurbsAt(uParameter, vParameter, m_uKnotData.closed, m_vKnotData.closed);
        }

        /// <summary>The surface with an open (clamped) knot vector in u.</summary>
        public Ellano3dBsplineSurface uOpened()
        {
            return (Ellano3dBsplineSurface)openedForm(0, false);
        }

        /// <summary>The surface with an open (clamped) knot vector in v.</summary>
        public Ellano3dBsplineSurface vOpened()
        {
            return (Ellano3dBsplineSurface)openedForm(1, false);
        }

        /// <summary>The surface with its u direction run backwards (its normal turned over).</summary>
        public Ellano3dBsplineSurface reverse()
        {
            return (Ellano3dBsplineSurface)reversedForm(m_uKnotData, false);
        }

        /// <summary>The surface with a knot inserted in u (direction 0) or v (direction 1); null outside the domain.</summary>
        public Ellano3dBsplineSurface insertKnot(double knot, int direction)
        {
            return (Ellano3dBsplineSurface)knotInsertedForm(knot, direction, m_uKnotData, m_vKnotData, false);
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

/*
 * Evaluates a 3D Bezier surface by converting it to a cached NURBS surface whose knots come from
 * each direction's degree and control-point count, with no weights passed. Points come from
 * nurbsAt with neither direction treated as closed, and the domain comes from bezierDomain.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano3dBezierSurface
    {
        public Ellano3dBezierSurface(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoUVParameterDomain getParameterDomain()
        {
            return bezierDomain();
        }

        public override Ellano3dPoint coordinatesAt(double uParameter, double vParameter)
        {
            return nurbsAt(uParameter, vParameter, false, false);
        }

        internal override EllanoNurbsSurface nurbs()
        {
            return cachedNurbs(null, null, m_controlPoints, null, () => EllanoNurbsSurface.From(new EllanoBsplineKnot(uDegree, UControlPointCount, false), new EllanoBsplineKnot(vDegree, VControlPointCount, false), m_controlPoints, null));
        }
    }
}

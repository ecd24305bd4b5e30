/*
 * Evaluates one branch of a 2D hyperbola, (a cosh t, b sinh t) in its frame, over an unbounded
 * parameter. Since cosh t ≥ 1, every point lies on the frame's +x side at local x of at least a.
 */
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public partial class Ellano2dHyperbola
    {
        public Ellano2dHyperbola(IntPtr p)
        {
            fromGhl(p);
        }

        public override EllanoParameterDomain getParameterDomain()
        {
            return new EllanoParameterDomain(false, false, new EllanoParameterSection(0.0, 1.0));
        }

        public override EllanoPoint coordinatesAt(double parameter)
        {
            return m_position.pointAt(m_xRadius * Math.Cosh(parameter), m_yRadius * Math.Sinh(parameter));
        }

        internal override double[] derivAt(double t)
        {
            var v = m_position.vectorAt(m_xRadius * Math.Sinh(t), m_yRadius * Math.Cosh(t));
            return new double[] { v.x, v.y, 0.0 };
        }

        internal override EllanoParameterSection sampleSection(double[] center, double radius)
        {
            // Whatever the sphere, sampling uses t from -5 to 5, where cosh reaches about 74 times
            // the x radius.
            return new EllanoParameterSection(-5.0, 10.0);
        }
    }
}

/*
 * A 2D point that also records the curve and parameter it came from. One constructor takes the
 * given coordinates as they are, while the other evaluates the curve's coordinatesAt at the
 * parameter. The curve and parameter setters do not recompute x and y, so after changing them the
 * stored coordinates need not lie on the curve.
 */
using System;

namespace Dramelia.Ellano
{
    /// <summary>A 2D point that lies on a curve at a parameter.</summary>
    public class Ellano2dPointOnCurve : Ellano2dPoint
    {
        protected EllanoCurve m_curve;
        protected double m_parameter;

        public Ellano2dPointOnCurve(EllanoCurve curve, double parameter, Ellano2dPoint coordinate)
        {
            m_curve = curve;
            m_parameter = parameter;
            x = coordinate.x;
            y = coordinate.y;
        }

        public Ellano2dPointOnCurve(EllanoCurve curve, double parameter)
        {
            m_curve = curve;
            m_parameter = parameter;
            // Only X and Y of the evaluated point are kept.
            EllanoPoint p = curve.coordinatesAt(parameter);
            x = p.X;
            y = p.Y;
        }

        protected Ellano2dPointOnCurve()
        {
        }

        public EllanoCurve curve
        {
            get { return m_curve; }
            set { m_curve = value; }
        }

        public double parameter
        {
            get { return m_parameter; }
            set { m_parameter = value; }
        }
    }
}

/*
 * A 2D coordinate frame made of an origin point and a reference direction, used to map local
 * coordinates (a, b) into world coordinates. The x axis is the normalised reference direction and
 * the y axis is that axis turned a quarter turn counter-clockwise, so the frame is right-handed
 * and orthonormal whenever the direction is non-zero. pointAt adds the origin and vectorAt does
 * not, which is why the conic classes use vectorAt for their derivatives.
 */
using System;

namespace Dramelia.Ellano
{
    /// <summary>A 2D frame: origin and the direction of its x axis.</summary>
    public class Ellano2dAxis2Placement : EllanoGeometry
    {
        protected Ellano2dPoint m_location;
        protected Ellano2dPoint m_refDirection;

        public Ellano2dAxis2Placement(Ellano2dPoint location, Ellano2dPoint refDirection)
        {
            m_location = location;
            m_refDirection = refDirection;
        }

        public Ellano2dAxis2Placement(IntPtr p)
        {
            fromGhl(p);
        }

        protected Ellano2dAxis2Placement()
        {
        }

        public new Ellano2dAxis2Placement Duplicate()
        {
            return (Ellano2dAxis2Placement)Clone();
        }

        public static new EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano2dAxis2Placement(p);
        }

        public override int dimension()
        {
            return 2;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.GhlAxis2Placement2dType;
        }

        public Ellano2dPoint location
        {
            get { return m_location; }
            set { m_location = value; }
        }

        public Ellano2dPoint refDirection
        {
            get { return m_refDirection; }
            set { m_refDirection = value; }
        }

        /// <summary>Unit x direction.</summary>
        public Ellano2dPoint xAxis()
        {
            // A zero reference direction comes back unchanged from unitVector, so both axes become
            // zero and every pointAt collapses onto the location.
            return m_refDirection.unitVector();
        }

        /// <summary>Unit y direction (x turned by +90 degrees).</summary>
        public Ellano2dPoint yAxis()
        {
            Ellano2dPoint u = xAxis();
            // Rotates (x, y) to (-y, x): an x axis of (0.6, 0.8) gives a y axis of (-0.8, 0.6).
            return new Ellano2dPoint(-u.y, u.x);
        }

        /// <summary>The point at local coordinates (a, b).</summary>
        public Ellano2dPoint pointAt(double a, double b)
        {
            Ellano2dPoint u = xAxis(), v = yAxis();
            // Origin plus a along x plus b along y: with location (1, 2), x axis (0, 1) and y axis
            // (-1, 0), pointAt(3, 4) is (1 - 4, 2 + 3) = (-3, 5).
            return new Ellano2dPoint(m_location.x + u.x * a + v.x * b, m_location.y + u.y * a + v.y * b);
        }

        /// <summary>The vector with local components (a, b).</summary>
        public Ellano2dPoint vectorAt(double a, double b)
        {
            Ellano2dPoint u = xAxis(), v = yAxis();
            // Same combination without the origin, so it turns directions and derivatives into the
            // world frame without moving them.
            return new Ellano2dPoint(u.x * a + v.x * b, u.y * a + v.y * b);
        }
    }
}

/*
 * Holds a 3D coordinate frame as a location, an axis and a reference direction, and maps local
 * coordinates to world points and back. The stored axis and reference direction need not be unit
 * length or perpendicular. Each call to xAxis, yAxis or zAxis derives a right-handed orthonormal
 * set from them afresh, so a change made through a property affects every later result. pointAt
 * adds vectorAt to the location, and localOf projects the offset from the location onto the same
 * three axes, undoing pointAt when the axis and reference direction are not parallel.
 */
using System;

namespace Dramelia.Ellano
{
    /// <summary>A 3D frame: origin, z axis and the direction of its x axis.</summary>
    public class Ellano3dAxis2Placement : EllanoGeometry
    {
        protected Ellano3dPoint m_location;
        protected Ellano3dPoint m_axis;
        protected Ellano3dPoint m_refDirection;

        public Ellano3dAxis2Placement(Ellano3dPoint location, Ellano3dPoint axis, Ellano3dPoint refDirection)
        {
            m_location = location;
            m_axis = axis;
            m_refDirection = refDirection;
        }

        public Ellano3dAxis2Placement(IntPtr p)
        {
            fromGhl(p);
        }

        protected Ellano3dAxis2Placement()
        {
        }

        public new Ellano3dAxis2Placement Duplicate()
        {
            return (Ellano3dAxis2Placement)Clone();
        }

        public static new EllanoGeometry FromGhl(IntPtr p)
        {
            return new Ellano3dAxis2Placement(p);
        }

        public override int dimension()
        {
            return 3;
        }

        public override GhlType nameInGeometryType()
        {
            return GhlType.GhlAxis2Placement3dType;
        }

        public Ellano3dPoint location
        {
            get { return m_location; }
            set { m_location = value; }
        }

        public Ellano3dPoint axis
        {
            get { return m_axis; }
            set { m_axis = value; }
        }

        public Ellano3dPoint refDirection
        {
            get { return m_refDirection; }
            set { m_refDirection = value; }
        }

        /// <summary>Unit z direction.</summary>
        public Ellano3dPoint zAxis()
        {
            return m_axis.unitVector();
        }

        /// <summary>Unit x direction: refDirection made perpendicular to the axis.</summary>
        public Ellano3dPoint xAxis()
        {
            Ellano3dPoint w = zAxis();
            // Removes the part of refDirection along z (one Gram-Schmidt step): axis (0,0,2) and
            // refDirection (1,0,1) give w = (0,0,1) and r = (1,0,0).
            Ellano3dPoint r = m_refDirection - w * m_refDirection.dotProduct(w);
            return r.unitVector();
        }

        /// <summary>Unit y direction (z cross x).</summary>
        public Ellano3dPoint yAxis()
        {
            // Because z and x are unit length and perpendicular, their cross product is already
            // unit length, so it needs no normalising.
            return zAxis().crossProduct(xAxis());
        }

        /// <summary>The point at local coordinates (a, b, c).</summary>
        public Ellano3dPoint pointAt(double a, double b, double c)
        {
            return m_location + vectorAt(a, b, c);
        }

        /// <summary>The vector with local components (a, b, c).</summary>
        public Ellano3dPoint vectorAt(double a, double b, double c)
        {
            return xAxis() * a + yAxis() * b + zAxis() * c;
        }

        /// <summary>Local coordinates of a world point.</summary>
        public Ellano3dPoint localOf(Ellano3dPoint p)
        {
            Ellano3dPoint d = p - m_location;
            // Plain dot products give the local coordinates only because the three axes are
            // orthonormal.
            return new Ellano3dPoint(d.dotProduct(xAxis()), d.dotProduct(yAxis()), d.dotProduct(zAxis()));
        }
    }
}

/*
 * Spatial polyline made of a point list and a closed flag. It serves as its own polyline
 * approximation. enclose gives a closed version, dropping the last point when P0.isOn reports it
 * on the first point.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
	public partial class Ellano3dPolyline : EllanoPolyline
	{
		new public Ellano3dPolyline Duplicate()
		{
			return (Ellano3dPolyline)Clone();
		}

		new public Ellano3dPolyline clone()
		{
			return (Ellano3dPolyline)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano3dPolyline(p);
		}

		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl3dPolyline;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl3dPolyline;
		}

		public Ellano3dPolyline(Ellano3dPoint p0, Ellano3dPoint p1)
		{
			// A two-point polyline is always open.
			m_points = new List<EllanoPoint>(2);
			m_points.Add(p0); m_points.Add(p1);
			m_closed = false;
		}

		public Ellano3dPolyline(List<EllanoPoint> points, [MarshalAs(UnmanagedType.U1)] bool closed)
		{
			m_points = points;
			m_closed = closed;
		}

		protected Ellano3dPolyline()
		{
		}

		public override EllanoPolyline asEllanoPolyline(double tol)
		{
			// Returns this same instance, so tol has no effect and edits to the result change this
			// polyline.
			return this;
		}
		
		public override EllanoPolyline enclose()
		{
			// An already closed polyline returns itself, not a copy.
			if ( m_closed ) return this;

			// An empty point list throws here. A single point is also the last point and lies on
			// itself, so the result is an empty closed polyline.
			Ellano3dPoint P0 = (Ellano3dPoint)m_points[0];
			int uipc = PointCount;
			Ellano3dPoint LastPoint = (Ellano3dPoint)m_points[uipc - 1];
			// With A, B, C, A the copy holds A, B, C and the closed flag joins C back to A. With
			// A, B, C the same list is reused and only the flag changes.
			if ( P0.isOn(LastPoint) == true )
			{
				List<EllanoPoint> points = new List<EllanoPoint>(uipc - 1);
				for ( int ui = 0; ui < uipc - 1; ui++ )
					points.Add(m_points[ui]);
				return new Ellano3dPolyline(points, true);
			}
			// The new polyline shares m_points with this one.
			return new Ellano3dPolyline(m_points, true);
		}
	}
}

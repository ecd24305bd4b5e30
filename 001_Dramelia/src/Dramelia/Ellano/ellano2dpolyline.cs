using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
	public partial class Ellano2dPolyline : EllanoPolyline
	{
		new public Ellano2dPolyline Duplicate()
		{
			return (Ellano2dPolyline)Clone();
		}

		new public Ellano2dPolyline clone()
		{
			return (Ellano2dPolyline)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano2dPolyline(p);
		}

		public new static int Dimension()
		{
			return 2;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl2dPolyline;
		}
		
		public override int dimension()
		{
			return 2;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl2dPolyline;
		}

		public Ellano2dPolyline(Ellano2dPoint p0, Ellano2dPoint p1)
		{
			m_points = new List<EllanoPoint>(2);
			m_points.Add(p0); m_points.Add(p1);
			m_closed = false;
		}

		public Ellano2dPolyline(List<EllanoPoint> points, [MarshalAs(UnmanagedType.U1)] bool closed)
		{
			m_points = points;
            m_closed = closed;
		}

		protected Ellano2dPolyline()
		{
		}

		public bool isClockwise
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				Debug.Assert(m_closed == true);

				unsafe
				{
					Orientation lDir;
					NativePolyline* ln = (NativePolyline*)ghlGeometry().ToPointer();
					lDir = Module1.ellanoLine2dDir(ln);
					Module1.ellanoFree(ln);
#if DEBUG
					System.Diagnostics.Debug.Assert(lDir != Orientation.Unknown);
#endif
					return lDir == Orientation.Clockwise ? true : false;
				}
			}
		}

		public override EllanoPolyline asEllanoPolyline(double tol)
		{
			return this;
		}
		
		public override EllanoPolyline enclose()
		{
			if ( m_closed ) return this;

			Ellano2dPoint P0 = (Ellano2dPoint)m_points[0];
			int uipc = PointCount;
			Ellano2dPoint LastPoint = (Ellano2dPoint)m_points[uipc - 1];
			if ( P0.isOn(LastPoint) == true )
			{
				List<EllanoPoint> points = new List<EllanoPoint>(uipc - 1);
				for ( int ui = 0; ui < uipc - 1; ui++ )
					points.Add(m_points[ui]);
				return new Ellano2dPolyline(points, true);
			}
			return new Ellano2dPolyline(m_points, true);
		}
	}
}

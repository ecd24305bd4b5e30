/*
 * Builds a spatial curve from a list of trimmed curve segments plus a closed flag. asSimple sends
 * the native form to the native simplify routine, wraps the simplified copy as a new composite
 * curve, then frees both native buffers.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
	public partial class Ellano3dCompositeCurve : EllanoCompositeCurve
	{
		new public Ellano3dCompositeCurve Duplicate()
		{
			return (Ellano3dCompositeCurve)Clone();
		}

		new public Ellano3dCompositeCurve clone()
		{
			// Shallow copy: both instances share one segment list, so adding a segment to either
			// changes both.
			return (Ellano3dCompositeCurve)MemberwiseClone();
		}

		new public static EllanoGeometry FromGhl(System.IntPtr p)
		{
			return new Ellano3dCompositeCurve(p);
		}

		public new static int Dimension()
		{
			return 3;
		}
		
		public new static GhlType NameInGeometryType()
		{
			return GhlType.ellanoToGhl3dCompositeCurve;
		}
		
		public override int dimension()
		{
			return 3;
		}

		public override GhlType nameInGeometryType()
		{
			return GhlType.ellanoToGhl3dCompositeCurve;
		}

		public Ellano3dCompositeCurve(List<EllanoTrimmedCurve> segments,
									[MarshalAs(UnmanagedType.U1)] bool closed)
		{
			// The segment list is stored by reference, not copied.
			m_segments = segments;
			m_closed = closed;
		}
	
		protected Ellano3dCompositeCurve()
		{
		}

		public override EllanoCompositeCurve asSimple()
		{
			unsafe
			{
				// rc must be built from copy before the two ellanoFree calls release the native
				// memory it reads.
				NativeCompositeCurve* copy, simple = (NativeCompositeCurve*)ghlGeometry().ToPointer();
				copy = Module1.ellanoCompositeCurve_ToSimple(simple);
				Ellano3dCompositeCurve rc = new Ellano3dCompositeCurve(new System.IntPtr(copy));
				Module1.ellanoFree(simple);
				Module1.ellanoFree(copy);
				return rc;
			}
		}
	}
}

/*
 * Generates hatch lines inside a closed 2D outline and holds the hatch's placement frame.
 * GbHatchingLine and GbHatchingMultiline implement expand_ by aligning a start offset with
 * GetStartPosition and sweeping lines with expandLine. Each swept line goes through addPoints,
 * which keeps only the pieces whose midpoints lie inside the outline and appends them to a
 * GbGraphicsWork buffer as Normal/Break vertex pairs. explode reads that buffer back as two-point
 * polylines. The frame m_position is kept with unit u and v and w = u × v by the position setter,
 * and the transforms go through that setter.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Dramelia.StPL;

namespace Dramelia
{
	public abstract partial class GbHatching : StObject
	{
		/// <summary>
		/// Placement frame; the position setter keeps u and v unit length and w equal to their
		/// cross product.
		/// </summary>
		protected Ge3dMatrix m_position;
		/// <summary>
		/// Cached points with their vertex kinds in m_flags; reset clears both, the transforms move
		/// m_buffer in place, and neither is serialized.
		/// </summary>
		protected Ge3dPoint[] m_buffer;
		protected VertexType[] m_flags;
		protected bool m_area;

		#region constructor
		protected GbHatching()
		{
			m_area = false;
		}
		#endregion

		#region Miscellaneous
		public GbHatching Duplicate()
		{
			return (GbHatching)Clone();
		}
		/// <summary>
		/// MemberwiseClone is shallow: the copy shares m_position, m_buffer and m_flags with this
		/// object, and postCopy is what gives a copy its own instances.
		/// </summary>
		public GbHatching clone()
		{
			return (GbHatching)MemberwiseClone();
		}
		public abstract int type();
		public void reset()
		{
			m_buffer = null;
			m_flags = null;
		}
		/// <summary>
		/// hatching area
		/// </summary>
		public bool isArea
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_area;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_area = value;
			}
		}
		public Ge3dMatrix position
		{
			get
			{
				return m_position;
			}

			set
			{
				// Creates the frame on first assignment so the components below have somewhere to
				// go.
				if (m_position == null) m_position = new Ge3dMatrix();

				// Only u, v and t are taken from value; value.w is ignored and rebuilt from the
				// normalised axes.
				Ge3dPoint u = value.u.unitVector();
				m_position.u = u;

				Ge3dPoint v = value.v.unitVector();
				m_position.v = v;

				// The local copy is passed by ref so CrossProduct reads the freshly normalised u
				// and v.
				Ge3dMatrix mm_position = m_position;
				Ge3dPoint w = Ge3dPoint.CrossProduct(ref mm_position.u, ref mm_position.v);
				m_position.w = w;

				m_position.t = value.t;
			}
		}
		/// <summary>
		/// Set the position based on the curve
		/// </summary>
		/// <param name="crv"></param>
		/// <param name="p">position</param>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool setPositionWithTest(Ge3dCurve crv, Ge3dMatrix p)
		{
			// Fails unless the curve has a local frame whose normal is parallel to p.w. It then
			// projects p.t along p.w onto that plane and rebuilds the frame there with p's u and
			// v. For example, curve plane z=5, p.t=(1,2,0) and p.w=(0,0,1) give origin (1,2,5).
			Ge3dMatrix m = crv.localToWorldMatrix();
			if (m == null) return false;
			if (!m.w.isParallel(ref p.w)) return false;

			Ge3dPoint e = p.t + p.w;
			Ge3dLine l = new Ge3dLine(ref p.t, ref e);
			Ge3dPoint pp = new Ge3dPoint();
			if (!new Ge3dPlane(m).intersectWith(l, ref pp)) return false;
			m_position = Ge3dMatrix.FromVector(ref pp, ref p.u, ref p.v);

			return true;
		}
		[return: MarshalAs(UnmanagedType.U1)]
		public bool setPositionWithTest(Ge2dCurve crv, Ge2dMatrix p)
		{
			// The 2D overload does no test and always succeeds.
			m_position = p.as3dMatrix();
			return true;
		}

		public List<GbObject> explode(GbCurve crv)
		{
			GbGraphicsWork buffer = new GbGraphicsWork(100);
			// Both global locks are held, in the same order as in addPoints, while expand fills
			// the buffer.
			using (new Lock(GlobalLocker))
			using (new Lock(GlobalLocker2))
			{
				if (crv.is2d()) expand(crv.curve2D, buffer, 0);
				else expand(crv.curve3D, buffer, 0);
			}

			int count = buffer.count;
			List<GbObject> res = new List<GbObject>();
			if (crv.is2d())
			{
				// Vertices are read in (start, end) pairs, matching what addPoints writes. With
				// count 5 the pairs are (0,1) and (2,3), and the odd last vertex is dropped.
				for (int n = 0; n < count - 1; n += 2)
				{
					Ge2dPoint endPoint = (Ge2dPoint)buffer.vertices[n + 1];
					Gb2dPolyline e = new Gb2dPolyline(new Ge2dPolyline((Ge2dPoint)buffer.vertices[n], endPoint));
					// Each segment takes crv's properties, then its hatching is cleared so the
					// pieces are plain lines.
					crv.copyToProperty(e);

					e.hatching = null;
					res.Add(e);
				}
			}
			else
			{
				for (int n = 0; n < count - 1; n += 2)
				{
					Ge3dPoint[] endPoint = new Ge3dPoint[1];
					endPoint[0] = buffer.vertices[n + 1];
					Gb3dPolyline e = new Gb3dPolyline(new Ge3dPolyline(buffer.vertices[n], endPoint));
					crv.copyToProperty(e);

					e.hatching = null;
					res.Add(e);
				}
			}

			// Callers get null rather than an empty list when nothing was produced.
			return res.Count == 0 ? null : res;
		}

		#endregion

		#region transformation
		/// <summary>
		/// Transform the place
		/// </summary>
		/// <param name="m">affine matrix</param>
		public virtual void transformBy(Ge3dMatrix m)
		{
			// Goes through the position setter so the transformed frame is renormalised;
			// m_position must already be set.
			position = m_position * m;

			if (m_buffer != null) for (int n = 0, N = m_buffer.Length; n < N; ++n)
					m_buffer[n].transformBy(m);
		}
		/// <summary>
		/// Transformation of 2D
		/// </summary>
		/// <param name="m">Deformation matrix</param>
		public virtual void transformBy(Ge2dMatrix m)
		{
			position = m_position * m.as3dMatrix();

			if (m_buffer != null) for (int n = 0, N = m_buffer.Length; n < N; ++n)
					m_buffer[n].transformBy(m);
		}
		/// <summary>
		/// parallel translation
		/// </summary>
		/// <param name="v">parallel movement</param>
		public virtual void translateBy(ref Ge3dPoint v)
		{
			// A translation moves only the origin, so the frame is updated in place without
			// renormalising.
			m_position.translateBy(ref v);

			if (m_buffer != null) for (int n = 0, N = m_buffer.Length; n < N; ++n)
					m_buffer[n].translateBy(ref v);
		}
		/// <summary>
		/// parallel translation
		/// </summary>
		/// <param name="v">parallel movement</param>
		public virtual void translateBy(ref Ge2dPoint v)
		{
			m_position.translateBy(ref v);

			if (m_buffer != null) for (int n = 0, N = m_buffer.Length; n < N; ++n)
					m_buffer[n].translateBy(ref v);
		}
		#endregion

		#region StObject implementatio
		public override StObject postCopy()
		{
			base.postCopy();

			// Replaces the matrix and arrays shared by a memberwise copy with private copies, so
			// transforming the copy leaves the source alone.
			if (m_position != null) { Ge3dMatrix mm_position = (Ge3dMatrix)m_position.Clone(); m_position = mm_position; }
			Ge3dPoint[] mm_buffer = m_buffer;
			if (mm_buffer != null) m_buffer = (Ge3dPoint[])mm_buffer.Clone();

			VertexType[] mm_flags = m_flags;
			if (mm_flags != null) m_flags = (VertexType[])mm_flags.Clone();

			return this;
		}
		public override void writeObject(ObjectWriter writer)
		{
			base.writeObject(writer);

			// The layout after the base fields is version 0, frame, area flag; readObject reads
			// them in this order.
			writer.write7BitEncodedInt(0); // version
			m_position.writeTo(writer.writer);
			writer.write(m_area);
		}
		public override void readObject(ObjectReader reader)
		{
			base.readObject(reader);

			// The version is read to advance the stream; the fields that follow are read the same
			// way whatever its value.
			int version = reader.read7BitEncodedInt();
			if (m_position == null) m_position = new Ge3dMatrix();
			m_position.readFrom(reader.reader);
			m_area = reader.readBoolean();
		}
		#endregion

		#region protected Method
		protected abstract void expand_(GbGraphicsWork buffer, Ge2dPolyline poly2D, ref Ge2dPoint min, ref Ge2dPoint max);

		/// <summary>
		/// Sweeps lines from min to max, one per pitch step: constant y when xCoordinate is false,
		/// constant x when true. Each line is clipped through addPoints. Example: min.y=0,
		/// max.y=2.5 and pitch 1 give lines at y=0, 1 and 2, and the sweep stops at 3.
		/// </summary>
		protected void expandLine(GbGraphicsWork buffer, Ge2dPolyline poly2D, ref Ge2dPoint min, ref Ge2dPoint max, double pitch, [MarshalAs(UnmanagedType.U1)] bool xCoordinate)
		{
			double pos = 0;
			// A zero, negative or NaN pitch produces no lines.
			if (!(pitch > 0)) return;

			while (true)
			{
				Ge2dPoint sp = min;
				Ge2dPoint ep = max;
				if (xCoordinate)
				{
					double p = sp.x + pos;
					sp.x = p; ep.x = p;
					if (p > max.x) break;

				}
				else
				{
					double p = sp.y + pos;
					sp.y = p; ep.y = p;
					if (p > max.y) break;
				}

				Ge2dLine line = new Ge2dLine(ref sp, ref ep);
				addPoints(buffer, poly2D, line);

				double next = pos + pitch;
				// Stops once adding pitch no longer increases pos in floating point, which would
				// otherwise loop forever.
				if (next <= pos) break;
				pos = next;
			}
		}
		/// <summary>
		/// Builds the list start point, intersection points, end point and treats each neighbouring
		/// pair as a candidate segment. A pair is kept only when its midpoint tests inside (Test
		/// returns 1), and is written as a Normal start vertex then a Break end vertex. Example: a
		/// line crossing a square gives start, a, b, end, and only a–b is kept.
		/// </summary>
		protected void addPoints(GbGraphicsWork buffer, Ge2dPolyline poly2D, Ge2dLine line)
		{
			double[] params1, params2;
			Ge2dPoint[] pts = poly2D.intersectWith(line, out params1, out params2, true);
			List<Ge2dPoint> points;

			using (new Lock(GlobalLocker))
			using (new Lock(GlobalLocker2))
			{
				points = new List<Ge2dPoint>();
				int N;
				if (pts == null)
				{
					// With no intersections the whole line is one candidate, kept only if its
					// midpoint is inside.
					points.Capacity = 2;
					points.Add(line.startPoint);
					points.Add(line.endPoint);
					N = 2;
				}
				else
				{
					N = pts.Length;
					points.Capacity = N + 2;
					points.Add(line.startPoint);
					for (int n = 0; n < N; ++n) points.Add(pts[n]);
					points.Add(line.endPoint);
					N += 2;
				}

				for (int n = 0; n < N - 1; ++n)
				{
					Ge2dPoint ps = points[n];
					Ge2dPoint pe = points[n + 1];
					Ge2dPoint mid = pe;
					if (Ge2dInside.Test((ps + pe) * 0.5, poly2D) == 1)
					{
						buffer.addPoint(ref ps, VertexType.Normal);
						buffer.addPoint(ref mid, VertexType.Break);
					}
				}
			}
		}
		/// <summary>
		/// Returns a multiple of pitch, counted from 0, at or below min's coordinate, so lines sit
		/// on a fixed grid whatever min is. With pitch 1: -2.5 gives -3 and 2.5 gives 2; an exact
		/// positive multiple such as 2 gives 1, and 0 gives -1.
		/// </summary>
		protected static double GetStartPosition(ref Ge2dPoint min, double pitch, [MarshalAs(UnmanagedType.U1)] bool xCoordinate)
		{
			double pos = 0;
			if (!(pitch > 0)) return pos;

			if (xCoordinate)
			{
				double ix = min.x;
				if (ix < 0)
				{
					double t = ix;
					// The second condition stops the stepping once subtracting pitch no longer
					// changes pos.
					for (; pos > t && pos - pitch < pos; pos -= pitch) ;
				}
				else
				{
					double t = ix;
					for (; pos < t && pos + pitch > pos; pos += pitch) ;
					pos -= pitch;
				}
			}
			else
			{
				double iy = min.y;
				if (iy < 0)
				{
					double t = iy;
					for (; pos > t && pos - pitch < pos; pos -= pitch) ;
				}
				else
				{
					double t = iy;
					for (; pos < t && pos + pitch > pos; pos += pitch) ;
					pos -= pitch;
				}

			}

			return pos;
		}

		#endregion
	}
}

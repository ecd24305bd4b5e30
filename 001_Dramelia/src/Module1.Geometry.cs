/*
 * Geometry and rendering helpers for curves, surfaces and pens. Bezier subdivision, curve trimming
 * and polyline joining rebuild curve data. Area, bit and point-mapping helpers are plain
 * computations. The accuracy methods take two global locks, always in the same order, while they
 * expand geometry. The list-handle helpers keep a managed List behind a 64-bit GCHandle value
 * stored in unmanaged memory: allocate first, then set or read the target, and free once at the
 * end.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dramelia;
using Dramelia.Ellano;
using StPL = Dramelia.StPL;

internal partial class Module1
{
	/// <summary>
	/// Splits rational quadratic (pointSize 3) or cubic (pointSize 4) control points at u_factor by
	/// weighted de Casteljau steps. up/wt receive the first half and vp/wv the second half, and the
	/// two halves share the split point. Each new weight is w_a*(1-u)+w_b*u, and each new point is
	/// the weight-averaged pair divided by that weight. Example: u=0.5 with all weights 1 gives
	/// wt[1]=1 and up[1] at the midpoint of tmp[0] and tmp[1]. A zero weight sum divides by zero.
	/// </summary>
	internal static void SubdivideBezierControlPoints(int pointSize, double u_factor, Ge3dPoint[] tmp, double[] wtmp, Ge3dPoint[] up, double[] wt, Ge3dPoint[] vp, double[] wv)
	{
	    double xx;
	    double yy;
	    double ww;

	    yy = 1.0 - u_factor;
	    if (pointSize == 3)
	    {
	        up[0] = tmp[0];
	        wt[0] = wtmp[0];
	        vp[2] = tmp[2];
	        wv[2] = wtmp[2];
	
	        // First level, left side: blend tmp[0] and tmp[1]. The result feeds the second level
	        // below, so it must be written first.
	        xx = wtmp[1] * u_factor;
	        ww = wtmp[0] * yy;
	        wt[1] = ww + xx;
	        up[1].x = (tmp[0].x*ww + tmp[1].x*xx)/wt[1];
	        up[1].y = (tmp[0].y*ww + tmp[1].y*xx)/wt[1];
	        up[1].z = (tmp[0].z*ww + tmp[1].z*xx)/wt[1];
	
	
	        xx = wtmp[2] * u_factor;
	        ww = wtmp[1] * yy;
	        wv[1] = ww + xx;
	        vp[1].x = (tmp[1].x*ww + tmp[2].x*xx)/wv[1];
	        vp[1].y = (tmp[1].y*ww + tmp[2].y*xx)/wv[1];
	        vp[1].z = (tmp[1].z*ww + tmp[2].z*xx)/wv[1];
	
	        // Second level: blending the two first-level points gives the split point on the curve
	        // with its weight.
	        xx = wv[1] * u_factor;
	        ww = wt[1] * yy;
	        wt[2] = ww + xx;
	        up[2].x = (up[1].x * ww + vp[1].x * xx) / wt[2];
	        up[2].y = (up[1].y * ww + vp[1].y * xx) / wt[2];
	        up[2].z = (up[1].z * ww + vp[1].z * xx) / wt[2];
	
	        vp[0] = up[2];
	        wv[0] = wt[2];
	    }
	    else
	    {
	        // The assertion only fires in debug builds; in release any size other than 3 runs this
	        // cubic path, which reads four entries.
	        int isCubic = (pointSize == 4) ? 1 : 0;
	        System.Diagnostics.Debug.Assert(isCubic!=0);
	        double w1, w2;
	        Ge3dPoint p1 = new Ge3dPoint();
	
	        up[0] = tmp[0];
	        wt[0] = wtmp[0];
	        vp[3] = tmp[3];
	        wv[3] = wtmp[3];
	        
	        xx = wtmp[1] * u_factor;
	        ww = wtmp[0] * yy;
	        wt[1] = ww + xx;
	        up[1].x = (tmp[0].x*ww + tmp[1].x*xx)/wt[1];
	        up[1].y = (tmp[0].y*ww + tmp[1].y*xx)/wt[1];
	        up[1].z = (tmp[0].z*ww + tmp[1].z*xx)/wt[1];
	
	        // p1 is the middle first-level point. It is kept in locals because no output slot
	        // holds it, yet both second-level points need it.
	        w2 = wtmp[2];
	        xx = w2 * u_factor;
	        ww = wtmp[1] * yy;
	        w1 = ww + xx;
	        p1.x = (tmp[1].x*ww + tmp[2].x*xx)/w1;
	        p1.y = (tmp[1].y*ww + tmp[2].y*xx)/w1;
	        p1.z = (tmp[1].z*ww + tmp[2].z*xx)/w1;
	
	        xx = wtmp[3] * u_factor;
	        ww = w2 * yy;
	        wv[2] = ww + xx;
	        vp[2].x = (tmp[2].x*ww + tmp[3].x*xx)/wv[2];
	        vp[2].y = (tmp[2].y*ww + tmp[3].y*xx)/wv[2];
	        vp[2].z = (tmp[2].z*ww + tmp[3].z*xx)/wv[2];
	
	        xx = w1 * u_factor;
	        ww = wt[1] * yy;
	        wt[2] = ww + xx;
	        up[2].x = (up[1].x*ww + p1.x*xx)/wt[2];
	        up[2].y = (up[1].y*ww + p1.y*xx)/wt[2];
	        up[2].z = (up[1].z*ww + p1.z*xx)/wt[2];
	
	        xx = wv[2] * u_factor;
	        ww = w1 * yy;
	        wv[1] = ww + xx;
	        vp[1].x = (vp[2].x*xx + p1.x*ww)/wv[1];
	        vp[1].y = (vp[2].y*xx + p1.y*ww)/wv[1];
	        vp[1].z = (vp[2].z*xx + p1.z*ww)/wv[1];
	
	        // Third level: the split point, which ends up and starts vp.
	        xx = wv[1] * u_factor;
	        ww = wt[2] * yy;
	        wt[3] = ww + xx;
	        up[3].x = (up[2].x * ww + vp[1].x * xx) / wt[3];
	        up[3].y = (up[2].y * ww + vp[1].y * xx) / wt[3];
	        up[3].z = (up[2].z * ww + vp[1].z * xx) / wt[3];
	
	        vp[0] = up[3];
	        wv[0] = wt[3];
	    }
	}

    /// <summary>
    /// For each input curve, removes every parameter range that overlaps any composite in arg1 and
    /// returns the remaining pieces. A curve with no overlap is returned as given. The result is
    /// null if nothing remains.
    /// </summary>
    internal static List<EllanoCurve> TrimCurvesByOverlap(List<EllanoCurve> arg, List<Ellano2dCompositeCurve> arg1)
    {
        int i, j, ii, n, m;
        List<EllanoCurve> ret;
        EllanoCurve c;
        Ellano2dCompositeCurve cc;
        EllanoParameterSection[] sections;

        n = arg.Count;
        ret = new List<EllanoCurve>(n);

        for (i = 0; i < n; ++i)
        {
            c = arg[i];
            // Wraps each curve as a trimmed curve, then as a one-item composite, so
            // getOverlapSection can be called on it.
            if (!c.isTrimmedCurve())
            {
                EllanoParameterSection sc = c.parameterSection();
                c = new Ellano2dTrimmedCurve(c, sc);
            }
            List<EllanoTrimmedCurve> comp = new List<EllanoTrimmedCurve>(1);
            comp.Add((EllanoTrimmedCurve)c);
            cc = new Ellano2dCompositeCurve(comp, false);

            List<EllanoParameterSection> ss = new List<EllanoParameterSection>(arg1.Count);
            m = arg1.Count;
            for (j = 0; j < m; ++j)
            {
                sections = cc.getOverlapSection(arg1[j]);
                if (sections != null)
                {
                    for (ii = 0; ii < sections.Length; ++ii)
                        ss.Add(sections[ii]);
                }
            }

            if (ss.Count == 0)
            {
                ret.Add(arg[i]);
                continue;
            }
            // Sections are sorted with SectionStartComparer before the walk below. The walk emits
            // a piece between each section and the previous one.
            ss.Sort(new SectionStartComparer());

            EllanoParameterSection wh = cc.parameterSection();
            double start = wh.start;
            double end = wh.end;
            double pp1 = 0.0;
            // Walk: emit [start, section low], then move start to section high. Example: curve
            // [0,10] with sections [2,3] and [6,8] gives [0,2], [3,6] and the tail [8,10]. An
            // inverted section is swapped first. The comparisons are exact, so a section that
            // begins right at start emits nothing.
            for (j = 0; j < ss.Count; ++j)
            {
                EllanoParameterSection section = ss[j];
                double p = section.start;
                pp1 = ss[j].end;

                if (p > pp1)
                {
                    double w = p;
                    p = pp1;
                    pp1 = w;
                }
                if (start != p)
                {
                    EllanoTrimmedCurve crv1 = Ellano2dTrimmedCurve.StartEnd(cc, start, p);
                    ret.Add(crv1.asSimple());
                }
                start = pp1;
            }
            if (end != pp1)
            {
                EllanoTrimmedCurve crv1 = Ellano2dTrimmedCurve.StartEnd(cc, pp1, end);
                ret.Add(crv1.asSimple());
            }

        }


        return ret.Count > 0 ? ret : null;
    }


    /// <summary>
    /// Joins 2D polylines whose end points meet within ParameterTolerance. Fewer than two curves,
    /// or no touching ends, return arg unchanged. An empty result returns null.
    /// </summary>
    internal static List<EllanoCurve> JoinConnectedPolylines(List<EllanoCurve> arg)
    {
        int i, n, j, k;
        double prec = EllanoSystem.ParameterTolerance;
        List<Ge2dPolyline> ll;
        int[,] pos;
        Ge2dPolyline p1, p2;
        bool fl;

        n = arg.Count;
        if (n < 2)
            return arg;
        ll = new List<Ge2dPolyline>(n);
        for (i = 0; i < n; ++i)
            ll.Add(Ge2dPolyline.FromEllano(arg[i]));
        // pos row i: [0] is the index touching i's start, [1] the index touching i's end. [2]/[3]
        // tell which end of that neighbor touches it: 1 for its start, 2 for its end. -1 means no
        // contact.
        pos = new int[n, 4];
        fl = false;

        for (i = 0; i < n; ++i)
        {
            Ge2dPolyline wh = ll[i];
            Ge2dPoint start = wh.startPoint;
            Ge2dPoint end = wh.endPoint;
            pos[i, 0] = -1;
            pos[i, 1] = -1;
            pos[i, 2] = -1;
            pos[i, 3] = -1;
            for (j = 0; j < n; ++j)
            {
                if (i == j)
                    continue;
                p1 = ll[j];
                Ge2dPoint p1s = p1.startPoint;
                Ge2dPoint p1e = p1.endPoint;
                int[] cnc = new int[] { -1, -1 };
                // A later match overwrites an earlier one. The end-point test comes second, so it
                // wins when a neighbor touches by both ends. If several neighbors touch, only the
                // last j is kept.
                if (start.Equals(ref p1s, prec)) cnc[0] = 1;
                if (start.Equals(ref p1e, prec)) cnc[0] = 2;
                if (end.Equals(ref p1s, prec)) cnc[1] = 1;
                if (end.Equals(ref p1e, prec)) cnc[1] = 2;

                if (cnc[0] != -1)
                {
                    pos[i, 0] = j;
                    pos[i, 2] = cnc[0];
                    fl = true;
                }
                if (cnc[1] != -1)
                {
                    pos[i, 1] = j;
                    pos[i, 3] = cnc[1];
                    fl = true;
                }

            }
        }
        if (!fl)
            return arg;

        List<Ge2dPolyline> newll = new List<Ge2dPolyline>(n);
        Ge2dPolyline current;
        for (i = 0; i < n; ++i)
        {
            if (ll[i] == null)
                continue;
            if (pos[i, 0] == -1 && pos[i, 1] == -1)
            {
                newll.Add(ll[i]);
                continue;
            }

            // merge is called on neighbor p2 with the current polyline, and p2 stays in ll[k]. The
            // neighbor's link that pointed at i is then redirected to i's other neighbor, so later
            // steps skip the removed i.
            current = ll[i];
            p1 = current;
            int byStart = pos[i, 0];
            if (pos[i, 0] != -1)
            {
                k = pos[i, 0];
                if (ll[k] != null)
                {
                    p2 = ll[k];
                    p2.merge(p1, prec);
                    p1 = p2;

                    if (pos[i, 2] == 1)
                    {
                        //Set byStart to end
                        pos[k, 0] = pos[i, 1]; pos[k, 2] = pos[i, 3];
                    }
                    else
                    {
                        //Set byEnd to end
                        pos[k, 1] = pos[i, 1]; pos[k, 3] = pos[i, 3];
                    }
                    pos[i, 0] = -1;
                    ll[i] = null;

                    // Merged results are added to newll only when i is the last index. Unconnected
                    // polylines are added as they are met.
                    if (i == n - 1 && pos[i, 1] == -1) { newll.Add(p2); continue; }
                }
            }

            if (pos[i, 1] != -1)
            {
                if (ll[pos[i, 1]] != null)
                {
                    k = pos[i, 1];
                    p2 = ll[k];
                    p2.merge(p1, prec);

                    if (pos[i, 3] == 1)
                    {
                        //Set byStart to start
                        pos[k, 0] = pos[i, 0]; pos[k, 2] = pos[i, 2];
                    }
                    else
                    {
                        //Set byEnd to start
                        pos[k, 1] = pos[i, 0]; pos[k, 3] = pos[i, 2];
                    }
                    pos[i, 1] = -1;
                    ll[i] = null;
                    // With both ends joined, the start neighbor byStart is also cleared from ll.
                    if (byStart != -1)
                        ll[byStart] = null;
                    if (i == n - 1)
                        newll.Add(p2);
                }
            }
        }

        n = newll.Count;
        if (n == 0)
            return null;
        List<EllanoCurve> ret = new List<EllanoCurve>(n);
        for (i = 0; i < n; ++i)
        {
            ret.Add(newll[i].asEllanoCurve());
        }

        return ret;
    }

	/// <summary>
	/// Adds one control vertex of a Bezier segment with count vertices. The first vertex is skipped
	/// when it equals the list's last vertex, so consecutive segments do not repeat their shared
	/// point. Inner vertices are marked VertexType.Bezier; the last vertex is added as is.
	/// </summary>
	internal static void AppendBezierVertex(int count, List<Vertex> vertices, int index, Vertex vertex)
	{
		if (index == 0)
		{
			if (vertices.Count == 0 || !Vertex.IsEqualTo(vertices[vertices.Count - 1], vertex))
			{
				vertices.Add(vertex);
			}
		}
		else if (index == count - 1)
		{
			vertices.Add(vertex);
		}
		else
		{
			vertex.Kind = VertexType.Bezier;
			vertices.Add(vertex);
		}
	}

	/// <summary>
	/// Expands the surface into work at the projection's base pixel accuracy. It then takes the
	/// pixel accuracy at the center of work's bounding box and returns the larger of the two
	/// values. GlobalLocker is always taken before GlobalLocker2, as in the other accuracy methods.
	/// </summary>
	internal static double ComputeSurfaceAccuracy(GbGraphicsWork work, GbProjection projection, Ge3dTrimmedSurface surface)
	{
		double accuracy = projection.m_pixelAccuracy;
		using (new StPL.Lock(StPL.StObject.GlobalLocker))
		{
			using (new StPL.Lock(StPL.StObject.GlobalLocker2))
			{
				surface.expand(work, 0, accuracy);
				Ge3dBox ge3dBox = new Ge3dBox();
				work.boundingBox(ge3dBox);
				Ge3dPoint center = ge3dBox.center();
				double pixelAccuracy = projection.getPixelAccuracy(center);
				if (accuracy < pixelAccuracy)
				{
					accuracy = pixelAccuracy;
				}
			}
		}
		return accuracy;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsFiniteValue(double n)
	{
		bool result;
		if (n <= double.MaxValue && n >= double.MinValue)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Heron's formula with num as half the perimeter. Example: sides 3, 4, 5 give num=6 and
	/// sqrt(6*3*2*1)=6. Sides that cannot form a triangle make the product negative and give NaN.
	/// </summary>
	internal static double TriangleAreaFromSides(double A, double B, double C)
	{
		double num = (A + B + C) * 0.5;
		return Math.Sqrt((num - A) * num * (num - B) * (num - C));
	}

	/// <summary>
	/// Sums two Heron triangles that share side c: (a, b, c) and (c, e, f). Any triangle whose area
	/// is NaN or infinite is counted as 0. Example: a unit square with c=sqrt(2) gives 0.5+0.5=1.
	/// </summary>
	internal static double QuadrilateralArea(double a, double b, double c, double e, double f)
	{
		double a2 = (a + b + c) * 0.5;
		double b2 = (c + e + f) * 0.5;
		double num = Math.Sqrt((a2 - a) * a2 * (a2 - b) * (a2 - c));
		double num2 = Math.Sqrt((b2 - c) * b2 * (b2 - e) * (b2 - f));
		double num3 = 0.0;
		if (IsFiniteValue(num))
		{
			num3 += num;
		}
		if (IsFiniteValue(num2))
		{
			num3 += num2;
		}
		return num3;
	}

	/// <summary>
	/// Needs at least three points and reads only the first four. For a quad, the P[2]-P[0]
	/// distance is the shared diagonal: triangles P0P1P2 and P2P3P0.
	/// </summary>
	internal static double TriangleOrQuadArea(Ge3dPoint[] P)
	{
		double a = P[0].distance(ref P[1]);
		double num = P[1].distance(ref P[2]);
		double num2 = P[2].distance(ref P[0]);
		double result;
		if (P.Length < 4)
		{
			result = TriangleAreaFromSides(a, num, num2);
		}
		else
		{
			double c = P[2].distance(ref P[3]);
			double num3 = P[3].distance(ref P[0]);
			result = QuadrilateralArea(a, num, num2, c, num3);
		}
		return result;
	}

	/// <summary>
	/// Reverses the low bitCount-1 bits and copies bit bitCount-1 unchanged; higher bits are
	/// dropped. Example: bitCount 4 and value 9 (1001b) give low bits 001 reversed to 100, plus bit
	/// 3, so 1100b = 12.
	/// </summary>
	internal static int ReverseBits(int value, int bitCount)
	{
		if (value == 0)
		{
			return 0;
		}
		int num = 0;
		int num2 = bitCount - 1;
		int num3 = 0;
		for (int i = num2 - 1; i >= 0; i--)
		{
			if ((1 << num3 & value) != 0)
			{
				num |= 1 << i;
			}
			num3++;
		}
		int num4 = 1 << num2;
		if ((num4 & value) != 0)
		{
			num |= num4;
		}
		return num;
	}

	/// <summary>
	/// Returns a new reversed copy; the input is not changed. An empty input gives an empty array.
	/// </summary>
	internal static int[] ReverseArray(int[] values)
	{
		int num = values.Length;
		int[] array = new int[num];
		for (int i = 0; i < num; i++)
		{
			array[i] = values[num - i - 1];
		}
		return array;
	}

	/// <summary>
	/// Maps each 3D point to 2D through uvPoints[indices[j]], where polyline[j] pairs with
	/// indices[j]. First it looks for a vertex within 1E-06. Then it looks for an open segment,
	/// carrying the 3D line parameter u onto the matching 2D segment. Then it tries the closing
	/// segment from last to first. A point found nowhere gets a default point after a debug
	/// assertion.
	/// </summary>
	internal static Ge2dPoint[] MapPointsToPolyline(Ge3dPoint[] points, Ge3dPoint[] polyline, int[] indices, Ge2dPoint[] uvPoints)
	{
		int num = points.Length;
		int num2 = polyline.Length;
		Ge2dPoint[] array = new Ge2dPoint[num];
		for (int i = 0; i < num; i++)
		{
			int j;
			for (j = 0; j < num2; j++)
			{
				if (points[i].distance(ref polyline[j]) < 1E-06)
				{
					array[i] = uvPoints[indices[j]];
					break;
				}
			}
			if (j == num2)
			{
				j = 0;
				while (j < num2 - 1)
				{
					Ge3dLine ge3dLine = new Ge3dLine(ref polyline[j], ref polyline[j + 1]);
					if (ge3dLine.lineSegmentContains(ref points[i]))
					{
						double u = ge3dLine.parameterAt(ref points[i]);
						Ge2dPoint ge2dPoint = new Ge2dLine(ref uvPoints[indices[j]], ref uvPoints[indices[j + 1]]).coordinatesAt(u);
						array[i] = ge2dPoint;
						break;
					}
					j++;
				}
				// j equals num2-1 only when no open segment contained the point, because a match
				// breaks out with j below num2-1.
				if (j == num2 - 1)
				{
					Ge3dLine ge3dLine2 = new Ge3dLine(ref polyline[num2 - 1], ref polyline[0]);
					if (ge3dLine2.lineSegmentContains(ref points[i]))
					{
						double u2 = ge3dLine2.parameterAt(ref points[i]);
						Ge2dPoint ge2dPoint2 = new Ge2dLine(ref uvPoints[indices[num2 - 1]], ref uvPoints[indices[0]]).coordinatesAt(u2);
						array[i] = ge2dPoint2;
					}
					else
					{
						System.Diagnostics.Debug.Assert(false);
						Ge2dPoint ge2dPoint3 = default(Ge2dPoint);
						array[i] = ge2dPoint3;
					}
				}
			}
		}
		return array;
	}

    /// <summary>
    /// Both reset methods pass Ge3dPoint.Zero. ResetPointWithIndex passes hPen as an int;
    /// ResetPoint passes -1.
    /// </summary>
    internal unsafe static void ResetPointWithIndex(uint hPen, PointRecord* pDescr)
	{
        Module1.a(pDescr, Ge3dPoint.Zero, (int)hPen);
	}

    internal unsafe static void ResetPoint(PointRecord* pDescr)
	{
        Module1.a(pDescr, Ge3dPoint.Zero, -1);
	}

    internal unsafe static void ClearPoint(uint hPen, PointRecord* pDescr)
	{
	}

    [System.Security.SecuritySafeCritical]
    internal static unsafe List<int> GetIntListFromHandle(IntListHandle* pHandle)
    {
        IntPtr intPtr = new IntPtr(*(long*)pHandle);
        GCHandle wrapped = (GCHandle)intPtr;
        return (List<int>)wrapped.Target;
    }

    [System.Security.SecuritySafeCritical]
    internal static unsafe List<int> ReadIntListFromHandle(IntListHandle* pHandle)
    {
        IntPtr intPtr = new IntPtr(*(long*)pHandle);
        GCHandle wrapped = (GCHandle)intPtr;
        return (List<int>)wrapped.Target;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe IntListHandle* SetIntListHandle(IntListHandle* pHandle, List<int> list)
    {
        IntPtr intPtr = new IntPtr(*(long*)pHandle);
        GCHandle wrapped = (GCHandle)intPtr;
        wrapped.Target = list;
        return pHandle;
    }


    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeIntListHandle(IntListHandle* pHandle)
    {
        IntPtr intPtr = new IntPtr(*(long*)pHandle);
        GCHandle wrapped = (GCHandle)intPtr;
        wrapped.Free();
        *(long*)pHandle = 0L;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe IntListHandle* AllocIntListHandle(IntListHandle* pHandle)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(long*)pHandle = (long)intPtr.ToPointer();
        return pHandle;
    }

    [System.Security.SecuritySafeCritical]
    internal static unsafe List<Ge3dPoint> GetPointListFromHandle(PointListHandle* pHandle)
    {
        IntPtr intPtr = new IntPtr(*(long*)pHandle);
        GCHandle wrapped = (GCHandle)intPtr;
        return (List<Ge3dPoint>)wrapped.Target;
    }

    [System.Security.SecuritySafeCritical]
    internal static unsafe List<Ge3dPoint> ReadPointListFromHandle(PointListHandle* pHandle)
    {
        IntPtr intPtr = new IntPtr(*(long*)pHandle);
        GCHandle wrapped = (GCHandle)intPtr;
        return (List<Ge3dPoint>)wrapped.Target;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe PointListHandle* SetPointListHandle(PointListHandle* pHandle, List<Ge3dPoint> list)
    {
        IntPtr intPtr = new IntPtr(*(long*)pHandle);
        GCHandle wrapped = (GCHandle)intPtr;
        wrapped.Target = list;
        return pHandle;
    }

    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreePointListHandle(PointListHandle* pHandle)
    {
        IntPtr intPtr = new IntPtr(*(long*)pHandle);
        GCHandle wrapped = (GCHandle)intPtr;
        wrapped.Free();
        *(long*)pHandle = 0L;
    }

    [System.Security.SecuritySafeCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe PointListHandle* AllocPointListHandle(PointListHandle* pHandle)
    {
        IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
        *(long*)pHandle = (long)intPtr.ToPointer();
        return pHandle;
    }

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsFiniteNumber(double n)
	{
		bool result;
		if (n <= double.MaxValue && n >= double.MinValue)
		{
			result = true;
		}
		else
		{
			result = false;
		}
		return result;
	}

	internal static double TriangleAreaFromSideLengths(double A, double B, double C)
	{
		double num = (A + B + C) * 0.5;
		return Math.Sqrt((num - A) * num * (num - B) * (num - C));
	}

	/// <summary>
	/// Same two-triangle sum as QuadrilateralArea, with c as the shared diagonal.
	/// </summary>
	internal static double QuadrilateralAreaFromSides(double a, double b, double c, double e, double f)
	{
		double a2 = (a + b + c) * 0.5;
		double b2 = (c + e + f) * 0.5;
		double num = Math.Sqrt((a2 - a) * a2 * (a2 - b) * (a2 - c));
		double num2 = Math.Sqrt((b2 - c) * b2 * (b2 - e) * (b2 - f));
		double num3 = 0.0;
		if (IsFiniteNumber(num))
		{
			num3 += num;
		}
		if (IsFiniteNumber(num2))
		{
			num3 += num2;
		}
		return num3;
	}

	internal static double PointsPolygonArea(Ge3dPoint[] P)
	{
		double a = P[0].distance(ref P[1]);
		double num = P[1].distance(ref P[2]);
		double num2 = P[2].distance(ref P[0]);
		double result;
		if (P.Length < 4)
		{
			result = TriangleAreaFromSideLengths(a, num, num2);
		}
		else
		{
			double c = P[2].distance(ref P[3]);
			double num3 = P[3].distance(ref P[0]);
			result = QuadrilateralAreaFromSides(a, num, num2, c, num3);
		}
		return result;
	}

	/// <summary>
	/// Same steps and lock order as ComputeSurfaceAccuracy, for any GbGeometry.
	/// </summary>
	internal static double ComputeGeometryAccuracy(GbProjection P, GbGraphicsWork Q, GbGeometry R)
	{
		double pixelAccuracy = P.m_pixelAccuracy;
		using (new StPL.Lock(StPL.StObject.GlobalLocker))
		{
			using (new StPL.Lock(StPL.StObject.GlobalLocker2))
			{
				R.expand(Q, 0, pixelAccuracy);
				Ge3dBox ge3dBox = new Ge3dBox();
				Q.boundingBox(ge3dBox);
				Ge3dPoint g = ge3dBox.center();
				double num = P.getPixelAccuracy(g);
				if (pixelAccuracy < num)
				{
					pixelAccuracy = num;
				}
			}
		}
		return pixelAccuracy;
	}

	/// <summary>
	/// Returns the smallest power of two at or above number, or 2 when number is 2 or less.
	/// Examples: 3 gives 4, 5 gives 8, 8 gives 8, 100 gives 128. Keep number at or below 2^30 so
	/// the shift stays within int range.
	/// </summary>
	internal static int NextPowerOfTwo(int number)
	{
		int num = 2;
		while (num < number)
		{
			num <<= 1;
		}
		return num;
	}

	/// <summary>
	/// The pointer is reinterpreted as LayoutBlock24A*, not converted. ResetMbFromLw does the same
	/// with LwRecord.
	/// </summary>
	internal unsafe static void ResetMbFromLv(LvRecord* pStyle)
	{
        Module1.b((LayoutBlock24A*)pStyle);
	}

	internal unsafe static void ResetMbFromLw(LwRecord* pMatch)
	{
        Module1.b((LayoutBlock24A*)pMatch);
	}

	/// <summary>
	/// Mixes the three values into one long key. It XORs width with a fixed seed, multiplies by
	/// 16777619, XORs kind, multiplies again and XORs the pattern. The long arithmetic wraps on
	/// overflow in the default unchecked context. Different inputs can give the same key.
	/// </summary>
	internal static long HashPenStyle(int width, int kind, PenStyle pattern)
	{
		return ((width ^ 36342608889142559L) * 16777619L ^ kind) * 16777619L ^ (int)pattern;
	}

	/// <summary>
	/// dashStyle -3 reads the custom dashPattern by length: 6 gives DashDotDot and 4 gives DashDot.
	/// With 2 entries, Dot is chosen when the dash is shorter than the gap, else Dash, so {1,3}
	/// gives Dot and {2,2} gives Dash. Any other length, a null pattern or an unlisted style gives
	/// Solid.
	/// </summary>
	internal static PenStyle GetPenStyle(GraphicsPen pen)
	{
		switch ((int)pen.dashStyle)
		{
			case -3:
				if (pen.dashPattern != null)
				{
					int length = pen.dashPattern.Length;
					if (length == 6)
					{
						return PenStyle.DashDotDot;
					}
					if (length == 4)
					{
						return PenStyle.DashDot;
					}
					if (length == 2)
					{
						float dash = pen.dashPattern[0];
						float gap = pen.dashPattern[1];
						if (dash < gap)
						{
							return PenStyle.Dot;
						}
						return PenStyle.Dash;
					}
				}
				break;
			case 1:
			case 5:
				return PenStyle.Dash;
			case 2:
			case 6:
				return PenStyle.Dot;
			case 3:
			case 7:
				return PenStyle.DashDot;
			case 4:
			case 8:
				return PenStyle.DashDotDot;
		}
		return PenStyle.Solid;
	}

	/// <summary>
	/// Dash and Dot use factor 1; DashDot and DashDotDot use factor 2. Solid and any other value
	/// take the default branch, which writes ushort.MaxValue and factor 1 and returns. So the three
	/// single-argument calls at the end run only for the four patterned styles.
	/// </summary>
	internal unsafe static void SetStipplePattern(StipplePatternRecord* linePattern, PenStyle pattern)
	{
		ushort stipple;
		ushort factor;
		switch (pattern)
		{
			case PenStyle.Dash:
				factor = 1;
				stipple = 61680;
				break;
			case PenStyle.Dot:
				factor = 1;
				stipple = 52428;
				break;
			case PenStyle.DashDot:
				factor = 2;
				stipple = 65436;
				break;
			case PenStyle.DashDotDot:
				factor = 2;
				stipple = 64716;
				break;
			default:
                Module1.a(linePattern, ushort.MaxValue);
                Module1.b(linePattern, ushort.MaxValue);
				c(linePattern, 1);
				return;
		}
        Module1.a(linePattern, stipple);
        Module1.b(linePattern, ushort.MaxValue);
		c(linePattern, factor);
        Module1.a(linePattern);
        Module1.b(linePattern);
		c(linePattern);
	}

	/// <summary>
	/// Same seed-and-multiply mixing as HashPenStyle, over two ints.
	/// </summary>
	internal static long HashIntPair(int first, int second)
	{
		return (first ^ 36342608889142559L) * 16777619L ^ second;
	}

	/// <summary>
	/// Each of these three methods reinterprets a handle pointer as its record pointer before the
	/// call.
	/// </summary>
	internal unsafe static void ResetJ2Entry(J2Holder.J2Handle* match)
	{
        Module1.a((J2Holder.J2Record*)match);
	}

	internal unsafe static void ResetLoEntry(LoHolder.LoHandle* match)
	{
        Module1.a((LoHolder.LoRecord*)match);
	}

	internal unsafe static void ResetLnEntry(LnHolder.LnHandle* match)
	{
        Module1.a((LnHolder.LnRecord*)match);
	}


	/// <summary>
	/// An entity is cleared when its name is null or empty, or when name is non-empty and equals
	/// the entity's name. Only a cleared composite is searched further, so a child under a
	/// non-matching named parent is never reached. Example: name "A" stops at an entity named "B"
	/// but clears an unnamed one and descends into it.
	/// </summary>
	internal static void ClearMaterialByName(string name, GbEntity entity)
	{
		if (string.IsNullOrEmpty(entity.m_name) || (!string.IsNullOrEmpty(name) && !(name != entity.m_name)))
		{
			entity.material = null;
			if (entity.isComposite())
			{
				foreach (GbEntity entity2 in ((GbComposite)entity))
				{
                    Module1.ClearMaterialByName(name, entity2);
				}
			}
		}
	}

	/// <summary>
	/// Same steps and GlobalLocker-then-GlobalLocker2 order as ComputeGeometryAccuracy.
	/// </summary>
	internal static double ComputeGeometryAccuracyChecked(GbProjection projection, GbGraphicsWork work, GbGeometry geometry)
	{
		double pixelAccuracy = projection.m_pixelAccuracy;
		using (new StPL.Lock(StPL.StObject.GlobalLocker))
		{
			using (new StPL.Lock(StPL.StObject.GlobalLocker2))
			{
				geometry.expand(work, 0, pixelAccuracy);
				Ge3dBox ge3dBox = new Ge3dBox();
				work.boundingBox(ge3dBox);
				Ge3dPoint g = ge3dBox.center();
				double num = projection.getPixelAccuracy(g);
				if (pixelAccuracy < num)
				{
					pixelAccuracy = num;
				}
			}
		}
		return pixelAccuracy;
	}
}

// Stand-in for the native kernel's conic routines: exact rational forms of elliptic arcs and
// parabolic pieces, given a map from the conic's local plane to the world.
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    internal static class EllanoConics
    {
        /// <summary>Breaks of an arc section: at most an eighth of a turn apart.</summary>
        internal static List<double> ArcBreaks(EllanoParameterSection s)
        {
            int k = Math.Max(2, (int)Math.Ceiling(Math.Abs(s.increase) / (Math.PI / 8)));
            List<double> l = new List<double>(k + 1);
            for (int i = 0; i <= k; i++)
                l.Add(s.at((double)i / k));
            return l;
        }

        /// <summary>
        /// The elliptic arc (a cos t, b sin t) over the section as rational quadratic pieces of
        /// at most a quarter turn each.
        /// </summary>
        internal static EllanoNurbs Arc(Func<double, double, double[]> map, double a, double b, EllanoParameterSection s)
        {
            int k = Math.Max(1, (int)Math.Ceiling(Math.Abs(s.increase) / (Math.PI / 2) - 1e-9));
            double d = s.increase / k;
            double w = Math.Cos(d / 2);
            List<double[][]> segs = new List<double[][]>(k);
            List<double> br = new List<double>(k + 1) { 0.0 };
            for (int i = 0; i < k; i++)
            {
                double t0 = s.start + d * i, tm = t0 + d / 2, t1 = t0 + d;
                double[] p0 = map(a * Math.Cos(t0), b * Math.Sin(t0));
                double[] p1 = map(a * Math.Cos(tm) / w, b * Math.Sin(tm) / w);
                double[] p2 = map(a * Math.Cos(t1), b * Math.Sin(t1));
                segs.Add(new double[][] { EllanoNurbs.H(p0[0], p0[1], p0[2], 1.0), EllanoNurbs.H(p1[0], p1[1], p1[2], w), EllanoNurbs.H(p2[0], p2[1], p2[2], 1.0) });
                br.Add(Math.Abs(d) * (i + 1));
            }
            return EllanoNurbs.fromBeziers(2, segs, br);
        }

        /// <summary>The parabola (f t^2, 2 f t) over the section as one quadratic piece.</summary>
        internal static EllanoNurbs Parabola(Func<double, double, double[]> map, double f, EllanoParameterSection s)
        {
            double t0 = s.start, t1 = s.end;
            double[] p0 = map(f * t0 * t0, 2 * f * t0), p1 = map(f * t0 * t1, f * (t0 + t1)), p2 = map(f * t1 * t1, 2 * f * t1);
            List<double[][]> segs = new List<double[][]> { new double[][] { EllanoNurbs.H(p0[0], p0[1], p0[2], 1.0), EllanoNurbs.H(p1[0], p1[1], p1[2], 1.0), EllanoNurbs.H(p2[0], p2[1], p2[2], 1.0) } };
            return EllanoNurbs.fromBeziers(2, segs, new List<double> { 0.0, Math.Abs(s.increase) });
        }
    }
}

using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    /// <summary>
    /// Knot data of a B-spline: each distinct knot once with its multiplicity, the degree, the
    /// control point count and whether the curve is closed (periodic). A closed curve of n
    /// control points keeps the n + 1 knots of one period.
    /// </summary>
    public class EllanoBsplineKnot
    {
        int m_degree;
        int m_uicp;
        bool m_closed;
        double[] m_knots;
        int[] m_knotMulti;

        public EllanoBsplineKnot(int degree, int uicp, bool closed, double[] knots, int[] mult)
        {
            m_degree = degree;
            m_uicp = uicp;
            m_closed = closed;
            m_knots = knots;
            m_knotMulti = mult;
        }

        /// <summary>From a flat knot vector, where a repeated value gives the multiplicity.</summary>
        public EllanoBsplineKnot(int degree, int uicp, bool closed, double[] knots)
        {
            m_degree = degree;
            m_uicp = uicp;
            m_closed = closed;
            List<double> k = new List<double>();
            List<int> m = new List<int>();
            foreach (double u in knots)
            {
                if (k.Count > 0 && u == k[k.Count - 1])
                    m[m.Count - 1]++;
                else
                {
                    k.Add(u);
                    m.Add(1);
                }
            }
            m_knots = k.ToArray();
            m_knotMulti = m.ToArray();
        }

        /// <summary>
        /// Uniform knots: an open curve is clamped (end multiplicity degree + 1) on 0..uicp-degree;
        /// a closed one has the knots 0..uicp.
        /// </summary>
        public EllanoBsplineKnot(int degree, int uicp, bool closed)
        {
            m_degree = degree;
            m_uicp = uicp;
            m_closed = closed;
            int count = closed ? uicp + 1 : Math.Max(2, uicp - degree + 1);
            m_knots = new double[count];
            m_knotMulti = new int[count];
            for (int i = 0; i < count; i++)
            {
                m_knots[i] = i;
                m_knotMulti[i] = 1;
            }
            if (!closed)
            {
                m_knotMulti[0] = degree + 1;
                m_knotMulti[count - 1] = degree + 1;
            }
        }

        public int degree
        {
            get { return m_degree; }
            set { m_degree = value; }
        }

        public int uicp
        {
            get { return m_uicp; }
            set { m_uicp = value; }
        }

        public bool closed
        {
            get { return m_closed; }
            set { m_closed = value; }
        }

        public double[] knots
        {
            get { return m_knots; }
            set { m_knots = value; }
        }

        public int[] knotMulti
        {
            get { return m_knotMulti; }
            set { m_knotMulti = value; }
        }

        /// <summary>The knots with each value repeated by its multiplicity.</summary>
        public double[] flatKnots()
        {
            List<double> l = new List<double>();
            for (int i = 0; i < m_knots.Length; i++)
            {
                int m = m_knotMulti != null && i < m_knotMulti.Length ? m_knotMulti[i] : 1;
                for (int j = 0; j < m; j++)
                    l.Add(m_knots[i]);
            }
            return l.ToArray();
        }
    }
}

// Stand-in for the native 2D/3D kernel libraries (KendLibrary2d/3d): point-against-curve tests,
// composite simplification and the frees, worked out on the managed objects behind the handles.
using System;
using System.Collections.Generic;
using Dramelia.Ellano;

namespace KendLibrary2d
{
    public static unsafe class ModuleEllanoLib
    {
        /// <summary>1 when the point lies on the curve within the kernel tolerance, else 0.</summary>
        public static int DLL_ELLANO_2D_POINT_AND_CURVE_TOUCHING(void* point, void* curve)
        {
            return Touching(point, curve);
        }

        public static int DLL_ELLANO_3D_POINT_AND_CURVE_TOUCHING(void* point, void* curve)
        {
            return Touching(point, curve);
        }

        static int Touching(void* point, void* curve)
        {
            EllanoPoint p = EllanoKernel.Get<EllanoPoint>(point);
            EllanoCurve c = EllanoKernel.Get<EllanoCurve>(curve);
            if (p == null || c == null)
                return -1;
            return c.distance(p) <= EllanoSystem.Tolerance ? 1 : 0;
        }

        /// <summary>Side of the point against the curve at its nearest point: 0 on, 1 right, 2 left.</summary>
        public static int DLL_ELLANO_2D_ON_POINT_AND_CURVE_SIDE_OF(void* point, void* curve)
        {
            EllanoPoint p = EllanoKernel.Get<EllanoPoint>(point);
            EllanoCurve c = EllanoKernel.Get<EllanoCurve>(curve);
            if (p == null || c == null)
                return -1;
            double t = c.parameterAt(p);
            if (double.IsNaN(t))
                return -1;
            EllanoPoint q = c.coordinatesAt(t);
            EllanoPoint d = c.tangentVectorAt(t);
            double vx = p.X - q.X, vy = p.Y - q.Y;
            if (Math.Sqrt(vx * vx + vy * vy) <= EllanoSystem.Tolerance)
                return 0;
            double cross = d.X * vy - d.Y * vx;
            return cross > 0.0 ? 2 : 1;
        }

        /// <summary>Point against a closed curve: 0 on the curve, 1 inside, 2 outside.</summary>
        public static int DLL_ELLANO_2D_POINT_IN_CLOSED_CURVE(void* point, void* curve)
        {
            EllanoPoint p = EllanoKernel.Get<EllanoPoint>(point);
            EllanoCurve c = EllanoKernel.Get<EllanoCurve>(curve);
            if (p == null || c == null)
                return -1;
            double tol = EllanoSystem.Tolerance;
            List<EllanoPoint> pts = c.asEllanoPolyline(Math.Max(tol, 1e-7)).points;
            int n = pts.Count;
            bool inside = false;
            for (int i = 0; i < n; i++)
            {
                EllanoPoint a = pts[i], b = pts[(i + 1) % n];
                double dx = b.X - a.X, dy = b.Y - a.Y, l2 = dx * dx + dy * dy;
                double f = l2 == 0.0 ? 0.0 : Math.Max(0.0, Math.Min(1.0, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2));
                double ex = a.X + dx * f - p.X, ey = a.Y + dy * f - p.Y;
                if (Math.Sqrt(ex * ex + ey * ey) <= tol)
                    return 0;
                if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < a.X + (p.Y - a.Y) * dx / dy)
                    inside = !inside;
            }
            return inside ? 1 : 2;
        }

        /// <summary>A new handle for the simplified copy of a composite curve.</summary>
        public static IntPtr DLL_ELLANO_3D_CONVERT_COMPOSITECURVE_SIMPLE(void* curve)
        {
            EllanoCompositeCurve c = EllanoKernel.Get<EllanoCompositeCurve>(curve);
            return c == null ? IntPtr.Zero : EllanoKernel.Add(c.simplified());
        }

        public static void DLL_GEOM_DELETE(void* p)
        {
            EllanoKernel.Free(p);
        }

        public static void DLL_2D_ENTITY_DELETE(void* p)
        {
            EllanoKernel.Free(p);
        }

        public static void DLL_3D_ENTITY_DELETE(void* p)
        {
            EllanoKernel.Free(p);
        }

        public static void DLL_3D_GEOM_DELETE(void* p)
        {
            EllanoKernel.Free(p);
        }
    }
}

namespace KendLibrary3d
{
    /// <summary>The 3D library: its callers reach the routines through KendLibrary2d.</summary>
    public static class ModuleEllanoLib
    {
    }
}

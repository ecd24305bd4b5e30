// Stand-in for the native surface engine (EngineNative) and the kernel start-up (NativeModule):
// polyline-bounded patch of a surface, point on surface, domain simplification of a trimmed
// curve, and the frees, on the managed objects behind the handles.
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    internal static unsafe class EngineNative
    {
        /// <summary>
        /// The surface bounded by the polyline of its parameter rectangle (null when the surface
        /// is infinite in u or v).
        /// </summary>
        internal static PolylineBoundedHandle* e807_g3_surface_get_patch_polyline_by_tolerance(NativeEntity* s, double tol)
        {
            EllanoSurface surface = SurfaceOf(s);
            if (surface == null || !surface.isUFinite() || !surface.isVFinite())
                return null;
            EllanoParameterSection u = surface.uParameterSection, v = surface.vParameterSection;
            List<EllanoPoint> pts = new List<EllanoPoint>
            {
                new Ellano2dPoint(u.start, v.start), new Ellano2dPoint(u.end, v.start),
                new Ellano2dPoint(u.end, v.end), new Ellano2dPoint(u.start, v.end)
            };
            Ellano2dPolyline pl = new Ellano2dPolyline(pts, true);
            List<EllanoTrimmedCurve> segs = new List<EllanoTrimmedCurve> { Ellano2dTrimmedCurve.StartIncrease(pl, 0.0, 4.0) };
            Ellano3dCurveBoundedSurface b = new Ellano3dCurveBoundedSurface(surface, new Ellano2dCompositeCurve(segs, true), null);
            return (PolylineBoundedHandle*)EllanoKernel.AddPtr(b);
        }

        /// <summary>1 when the point lies on the surface within the kernel tolerance, else 0.</summary>
        internal static int e702_g3_khlabs_surface_point_contain(PointHandle* point, NativeEntity* s)
        {
            Ellano3dPoint p = EllanoKernel.Get<Ellano3dPoint>(point);
            EllanoSurface surface = SurfaceOf(s);
            if (p == null || surface == null)
                return -1;
            Ellano2dPoint uv = surface.parameterAt(p);
            if (uv == null)
                return 0;
            return p.distanceFrom(surface.coordinatesAt(uv)) <= EllanoSystem.Tolerance ? 1 : 0;
        }

        /// <summary>The surface behind a handle; a plane's handle holds its placement.</summary>
        static EllanoSurface SurfaceOf(void* p)
        {
            object o = EllanoKernel.Get(p);
            Ellano3dAxis2Placement a = o as Ellano3dAxis2Placement;
            return a != null ? new Ellano3dPlane(a) : o as EllanoSurface;
        }

        /// <summary>A new handle for the domain-simplified copy of a trimmed curve.</summary>
        internal static SurfaceHandle* e707_g1_kjopoint_get_domain_simplified_geometry(SurfaceHandle* g)
        {
            EllanoTrimmedCurve c = EllanoKernel.Get<EllanoTrimmedCurve>(g);
            return c == null ? null : (SurfaceHandle*)EllanoKernel.AddPtr(c.simplified());
        }

        internal static void e707_close_basic_geometry(void* p)
        {
            EllanoKernel.Free(p);
        }
    }

    internal static class NativeModule
    {
        /// <summary>The managed kernel needs no start-up.</summary>
        internal static void InitializeGhl()
        {
        }

        /// <summary>Back to the default kernel tolerance.</summary>
        internal static void InitializeTolerance()
        {
            EllanoSystem.Tolerance = EllanoSystem.DefaultTolerance;
        }
    }
}

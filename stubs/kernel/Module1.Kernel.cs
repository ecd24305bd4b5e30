// Stand-in for the kernel entry points of the C++/CLI module Module1: curve simplification,
// polyline orientation, the free, and the B-rep calls of EllanoBrepsCurve / EllanoBrepsSolid.
// They work on the managed objects behind the handles (EllanoKernel, EllanoBrepsModel).
// B-rep predicates answer 0 for true, as the native ones do.
using System;
using System.Collections.Generic;
using Dramelia.Ellano;

internal unsafe partial class Module1
{
    #region Curves

    internal static NativeTrimmedCurve* ellanoTrimmedCurve_ToSimple(NativeTrimmedCurve* curve)
    {
        EllanoTrimmedCurve c = EllanoKernel.Get<EllanoTrimmedCurve>(curve);
        return c == null ? null : (NativeTrimmedCurve*)EllanoKernel.AddPtr(c.simplified());
    }

    internal static NativeCompositeCurve* ellanoCompositeCurve_ToSimple(NativeCompositeCurve* curve)
    {
        EllanoCompositeCurve c = EllanoKernel.Get<EllanoCompositeCurve>(curve);
        return c == null ? null : (NativeCompositeCurve*)EllanoKernel.AddPtr(c.simplified());
    }

    /// <summary>Shoelace sign of a closed 2D polyline; Unknown when it encloses no area.</summary>
    internal static Orientation ellanoLine2dDir(NativePolyline* polyline)
    {
        EllanoPolyline p = EllanoKernel.Get<EllanoPolyline>(polyline);
        if (p == null)
            return Orientation.Unknown;
        double s = 0.0;
        for (int i = 0, n = p.points.Count; i < n; i++)
        {
            EllanoPoint a = p.points[i], b = p.points[(i + 1) % n];
            s += a.X * b.Y - b.X * a.Y;
        }
        if (s == 0.0)
            return Orientation.Unknown;
        return s < 0.0 ? Orientation.Clockwise : Orientation.CounterClockwise;
    }

    internal static void ellanoFree(void* p)
    {
        EllanoKernel.Free(p);
    }

    #endregion

    #region B-rep curve links

    static EllanoBrepsModel.CurveLinks Links(NativeCurve* c)
    {
        return EllanoKernel.Get<EllanoBrepsModel.CurveLinks>(c);
    }

    static EllanoCurve CurveOf(NativeEntity* e)
    {
        return EllanoKernel.Get<EllanoCurve>(e);
    }

    static EllanoBrepsModel.Edge EdgeOf(BrepEdgeHandle* e)
    {
        return EllanoKernel.Get<EllanoBrepsModel.Edge>(e);
    }

    /// <summary>Sets the 3D curve of a B-rep curve.</summary>
    internal static void a(NativeCurve* c, NativeEntity* e) { Links(c).curve3 = CurveOf(e); }

    /// <summary>Sets the curve on the P side.</summary>
    internal static void b(NativeCurve* c, NativeEntity* e) { Links(c).curveP = CurveOf(e); }

    /// <summary>Sets the curve on the Q side.</summary>
    internal static void c(NativeCurve* c, NativeEntity* e) { Links(c).curveQ = CurveOf(e); }

    internal static void a(NativeCurve* c, BrepEdgeHandle* e) { Links(c).edge3 = EdgeOf(e); }

    internal static void c(NativeCurve* c, BrepEdgeHandle* e) { Links(c).edgeP = EdgeOf(e); }

    internal static void e(NativeCurve* c, BrepEdgeHandle* e) { Links(c).edgeQ = EdgeOf(e); }

    internal static BrepEdgeHandle* d(NativeCurve* c) { return (BrepEdgeHandle*)EllanoBrepsModel.HandleOf(Links(c).edge3); }

    internal static BrepEdgeHandle* e(NativeCurve* c) { return (BrepEdgeHandle*)EllanoBrepsModel.HandleOf(Links(c).edgeP); }

    internal static BrepEdgeHandle* f(NativeCurve* c) { return (BrepEdgeHandle*)EllanoBrepsModel.HandleOf(Links(c).edgeQ); }

    internal static int b(NativeCurve* c, BrepEdgeHandle* e) { return Links(c).edge3 == EdgeOf(e) ? 0 : 1; }

    internal static int d(NativeCurve* c, BrepEdgeHandle* e) { return Links(c).edgeP == EdgeOf(e) ? 0 : 1; }

    internal static int f(NativeCurve* c, BrepEdgeHandle* e) { return Links(c).edgeQ == EdgeOf(e) ? 0 : 1; }

    #endregion

    #region B-rep solid

    static EllanoBrepsModel.Solid SolidOf(SolidHandle* s)
    {
        return EllanoKernel.Get<EllanoBrepsModel.Solid>(s);
    }

    /// <summary>A new empty solid.</summary>
    internal static SolidHandle* ae()
    {
        return (SolidHandle*)EllanoBrepsModel.HandleOf(new EllanoBrepsModel.Solid());
    }

    /// <summary>Frees a solid with its shells, faces, edges and vertices.</summary>
    internal static void a(SolidHandle* s)
    {
        EllanoBrepsModel.Solid solid = SolidOf(s);
        if (solid != null)
            solid.free();
    }

    internal static void a(ExtRepHandle* r)
    {
        EllanoKernel.Free(r);
    }

    internal static int c(SolidHandle* s)
    {
        return SolidOf(s).shells.Count;
    }

    /// <summary>The shell after the given one; null after the last.</summary>
    internal static ShellHandle* a(SolidHandle* s, ShellHandle* shell)
    {
        List<EllanoBrepsModel.Shell> l = SolidOf(s).shells;
        int i = l.IndexOf(EllanoKernel.Get<EllanoBrepsModel.Shell>(shell));
        return i >= 0 && i + 1 < l.Count ? (ShellHandle*)EllanoBrepsModel.HandleOf(l[i + 1]) : null;
    }

    internal static ShellHandle* a(SolidHandle* s, int i)
    {
        List<EllanoBrepsModel.Shell> l = SolidOf(s).shells;
        return i >= 0 && i < l.Count ? (ShellHandle*)EllanoBrepsModel.HandleOf(l[i]) : null;
    }

    internal static void a(SolidHandle* s, void* data)
    {
        SolidOf(s).applData = new IntPtr(data);
    }

    internal static void* d(SolidHandle* s)
    {
        return SolidOf(s).applData.ToPointer();
    }

    /// <summary>0 when the face is in the shell and has the vertex on its loop.</summary>
    internal static int a(SolidHandle* s, BrepVertexHandle* v, BrepFaceHandle* f, ShellHandle* shell)
    {
        EllanoBrepsModel.Face face = EllanoKernel.Get<EllanoBrepsModel.Face>(f);
        EllanoBrepsModel.Shell sh = EllanoKernel.Get<EllanoBrepsModel.Shell>(shell);
        EllanoBrepsModel.Vertex vx = EllanoKernel.Get<EllanoBrepsModel.Vertex>(v);
        return face != null && sh != null && vx != null && face.shell == sh && Array.IndexOf(face.loop, vx.index) >= 0 ? 0 : 1;
    }

    /// <summary>0 when the vertex is the start of the edge.</summary>
    internal static int a(SolidHandle* s, BrepEdgeHandle* e, BrepVertexHandle* v)
    {
        EllanoBrepsModel.Edge edge = EdgeOf(e);
        EllanoBrepsModel.Vertex vx = EllanoKernel.Get<EllanoBrepsModel.Vertex>(v);
        return edge != null && vx != null && edge.shell == vx.shell && edge.v0 == vx.index ? 0 : 1;
    }

    /// <summary>0 when the vertex is the end of the edge.</summary>
    internal static int b(SolidHandle* s, BrepEdgeHandle* e, BrepVertexHandle* v)
    {
        EllanoBrepsModel.Edge edge = EdgeOf(e);
        EllanoBrepsModel.Vertex vx = EllanoKernel.Get<EllanoBrepsModel.Vertex>(v);
        return edge != null && vx != null && edge.shell == vx.shell && edge.v1 == vx.index ? 0 : 1;
    }

    /// <summary>0 when the vertex is an end of the edge.</summary>
    internal static int a(SolidHandle* s, BrepVertexHandle* v, BrepEdgeHandle* e)
    {
        return a(s, e, v) == 0 || b(s, e, v) == 0 ? 0 : 1;
    }

    /// <summary>0 when the edge is a side of the face.</summary>
    internal static int a(SolidHandle* s, BrepEdgeHandle* e, BrepFaceHandle* f)
    {
        EllanoBrepsModel.Edge edge = EdgeOf(e);
        EllanoBrepsModel.Face face = EllanoKernel.Get<EllanoBrepsModel.Face>(f);
        return edge != null && face != null && face.hasSide(edge.v0, edge.v1) ? 0 : 1;
    }

    #endregion
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Dramelia.Ellano
{
    public partial class EllanoBrepsSolid
    {
        unsafe EllanoBrepsModel.Solid model
        {
            get { return EllanoKernel.Get<EllanoBrepsModel.Solid>(handle); }
        }

        /// <summary>The axis-parallel box between two corners; null when it has no volume.</summary>
        public static EllanoBrepsSolid MakeBox(Ellano3dPoint min, Ellano3dPoint max)
        {
            double x0 = Math.Min(min.x, max.x), x1 = Math.Max(min.x, max.x), y0 = Math.Min(min.y, max.y), y1 = Math.Max(min.y, max.y), z0 = Math.Min(min.z, max.z), z1 = Math.Max(min.z, max.z);
            if (x1 - x0 <= EllanoSystem.Tolerance || y1 - y0 <= EllanoSystem.Tolerance || z1 - z0 <= EllanoSystem.Tolerance)
                return null;
            Ellano3dAxis2Placement world = new Ellano3dAxis2Placement(new Ellano3dPoint(0, 0, 0), new Ellano3dPoint(0, 0, 1), new Ellano3dPoint(1, 0, 0));
            return OrientedBox(world, x0, y0, z0, x1, y1, z1);
        }

        /// <summary>The enclosed volume.</summary>
        public double getVolume()
        {
            EllanoBrepsModel.Solid m = model;
            return m == null ? 0.0 : m.volume();
        }

        /// <summary>Writes the shells, vertices and face loops to the debug output; false without a solid.</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool dump()
        {
            EllanoBrepsModel.Solid m = model;
            if (m == null)
                return false;
            for (int s = 0; s < m.shells.Count; s++)
            {
                EllanoBrepsModel.Shell sh = m.shells[s];
                Debug.WriteLine("shell " + s + ": " + sh.vertices.Count + " vertices, " + sh.faces.Count + " faces, " + sh.edges.Count + " edges");
                for (int i = 0; i < sh.vertices.Count; i++)
                    Debug.WriteLine("  v" + i + " " + sh.vertices[i].x + " " + sh.vertices[i].y + " " + sh.vertices[i].z);
                foreach (EllanoBrepsModel.Face f in sh.faces)
                    Debug.WriteLine("  f " + string.Join(" ", f.loop) + (f.parent != null ? " (hole)" : ""));
            }
            return true;
        }

        /// <summary>The faces as closed polylines (a hole face as a hole of its parent's polyline).</summary>
        List<Ge3dCurve> faceCurves()
        {
            List<Ge3dCurve> l = new List<Ge3dCurve>();
            EllanoBrepsModel.Solid m = model;
            if (m == null)
                return l;
            foreach (EllanoBrepsModel.Shell sh in m.shells)
            {
                Dictionary<EllanoBrepsModel.Face, Ge3dPolyline> map = new Dictionary<EllanoBrepsModel.Face, Ge3dPolyline>();
                foreach (EllanoBrepsModel.Face f in sh.faces)
                {
                    Ge3dPoint[] pts = new Ge3dPoint[f.loop.Length];
                    for (int i = 0; i < pts.Length; i++)
                    {
                        Ellano3dPoint v = sh.vertices[f.loop[i]];
                        pts[i] = new Ge3dPoint(v.x, v.y, v.z);
                    }
                    map[f] = new Ge3dPolyline(pts, true);
                }
                foreach (EllanoBrepsModel.Face f in sh.faces)
                {
                    if (f.parent == null)
                        l.Add(map[f]);
                    else if (map.ContainsKey(f.parent))
                        map[f.parent].addHole(map[f]);
                }
            }
            return l;
        }

        /// <summary>
        /// Boolean of two polyhedral solids through the library's face-polyline booleans
        /// (Ge3dSetOperation; op 0 difference, 1 union, 2 intersection), rebuilt as one B-rep;
        /// null, as the kernel answers, when there is no result or it does not close.
        /// </summary>
        List<EllanoBrepsSolid> setOp(EllanoBrepsSolid other, int op)
        {
            if (other == null)
                return null;
            List<Ge3dCurve> a = faceCurves(), b = other.faceCurves();
            int result = 0;
            List<Ge3dCurve> faces = op == 0 ? Ge3dSetOperation.Diff(a, b, ref result) : op == 1 ? Ge3dSetOperation.Union(a, b, ref result) : Ge3dSetOperation.Inter(a, b, ref result);
            if (faces == null || faces.Count == 0)
                return null;
            Ge3dSolid s = Ge3dSolid.FromCurves(faces);
            EllanoBrepsSolid k = s == null ? null : s.createEllanoBrepsSolid();
            return k == null ? null : new List<EllanoBrepsSolid> { k };
        }

        public List<EllanoBrepsSolid> setOpUnion(EllanoBrepsSolid other)
        {
            return setOp(other, 1);
        }

        public List<EllanoBrepsSolid> setOpDifference(EllanoBrepsSolid other)
        {
            return setOp(other, 0);
        }

        public List<EllanoBrepsSolid> setOpIntersection(EllanoBrepsSolid other)
        {
            return setOp(other, 2);
        }

        /// <summary>The union of the two solids as one solid; null when it cannot be built.</summary>
        public EllanoBrepsSolid rejoin(EllanoBrepsSolid other)
        {
            List<EllanoBrepsSolid> l = setOp(other, 1);
            return l == null ? null : l[0];
        }

        /// <summary>
        /// The pieces of the solid on either side of a plane (a plane or a surface bounded on
        /// one): each side is cut out by intersecting with a large box on that side. Other
        /// surfaces are not carried by this stand-in and answer as the kernel does when it fails
        /// (null), as does a plane that leaves nothing.
        /// </summary>
        public List<EllanoBrepsSolid> slice(EllanoSurface surface)
        {
            Ellano3dCurveBoundedSurface b = surface as Ellano3dCurveBoundedSurface;
            Ellano3dPlane plane = (b != null ? b.basisSurface : surface) as Ellano3dPlane;
            EllanoBrepsModel.Solid m = model;
            if (plane == null || m == null)
                return null;
            double r = 1.0;
            Ellano3dPoint o = plane.position.location;
            foreach (EllanoBrepsModel.Shell sh in m.shells)
                foreach (Ellano3dPoint v in sh.vertices)
                    r = Math.Max(r, 2 * v.distanceFrom(o) + 1.0);
            List<EllanoBrepsSolid> pieces = new List<EllanoBrepsSolid>(2);
            for (int side = 0; side < 2; side++)
            {
                EllanoBrepsSolid half = OrientedBox(plane.position, -r, -r, side == 0 ? 0.0 : -r, r, r, side == 0 ? r : 0.0);
                List<EllanoBrepsSolid> l = setOp(half, 2);
                if (l != null)
                    pieces.AddRange(l);
            }
            return pieces.Count > 0 ? pieces : null;
        }

        /// <summary>The box [x0,x1] x [y0,y1] x [z0,z1] in the frame of a placement.</summary>
        static EllanoBrepsSolid OrientedBox(Ellano3dAxis2Placement frame, double x0, double y0, double z0, double x1, double y1, double z1)
        {
            EllanoBrepsSolidER er = new EllanoBrepsSolidER();
            EllanoBrepsSolidER.Shell shell = er.addShell(null, 8, 24, 6);
            List<Ellano3dPoint> v = new List<Ellano3dPoint>(8);
            for (int i = 0; i < 8; i++)
            {
                Ellano3dPoint p = frame.pointAt((i & 1) == 0 ? x0 : x1, (i & 2) == 0 ? y0 : y1, (i & 4) == 0 ? z0 : z1);
                v.Add(p);
                shell.addVertex(p);
            }
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            foreach (int[] f in faces)
                shell.addFace(EllanoBrepsSolidER.PlanarFace(new List<Ellano3dPoint> { v[f[0]], v[f[1]], v[f[2]], v[f[3]] }), f, null);
            return er.createSolid();
        }
    }
}

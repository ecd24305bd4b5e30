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
            EllanoBrepsSolidER er = new EllanoBrepsSolidER();
            EllanoBrepsSolidER.Shell shell = er.addShell(null, 8, 24, 6);
            List<Ellano3dPoint> v = new List<Ellano3dPoint>(8);
            for (int i = 0; i < 8; i++)
            {
                Ellano3dPoint p = new Ellano3dPoint((i & 1) == 0 ? x0 : x1, (i & 2) == 0 ? y0 : y1, (i & 4) == 0 ? z0 : z1);
                v.Add(p);
                shell.addVertex(p);
            }
            int[][] faces = { new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 }, new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 }, new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 } };
            foreach (int[] f in faces)
                shell.addFace(EllanoBrepsSolidER.PlanarFace(new List<Ellano3dPoint> { v[f[0]], v[f[1]], v[f[2]], v[f[3]] }), f, null);
            return er.createSolid();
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

        // The booleans, slicing and rejoining of solids are the part of the native B-rep kernel
        // that this stand-in does not carry; they answer as the kernel does when it fails (null).

        public EllanoBrepsSolid rejoin(EllanoBrepsSolid other)
        {
            return null;
        }

        public List<EllanoBrepsSolid> slice(EllanoSurface surface)
        {
            return null;
        }

        public List<EllanoBrepsSolid> setOpUnion(EllanoBrepsSolid other)
        {
            return null;
        }

        public List<EllanoBrepsSolid> setOpDifference(EllanoBrepsSolid other)
        {
            return null;
        }

        public List<EllanoBrepsSolid> setOpIntersection(EllanoBrepsSolid other)
        {
            return null;
        }
    }
}

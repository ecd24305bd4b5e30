using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    /// <summary>
    /// Builder of a B-rep solid from its vertex-face form: shells of vertices and of faces given
    /// as vertex loops on a surface (a face with a parent face is a hole in it).
    /// </summary>
    public class EllanoBrepsSolidER
    {
        readonly List<Shell> m_shells = new List<Shell>();

        public class Shell
        {
            internal EllanoBrepsModel.Shell model = new EllanoBrepsModel.Shell();

            /// <summary>Adds a vertex and returns its index.</summary>
            public int addVertex(Ellano3dPoint point)
            {
                return model.addVertex(point).index;
            }

            public Face addFace(EllanoSurface surface, int[] indices, Face parent)
            {
                return new Face { model = model.addFace(surface, indices, parent == null ? null : parent.model) };
            }
        }

        public class Face
        {
            internal EllanoBrepsModel.Face model;
        }

        /// <summary>A new shell; the counts are capacity hints.</summary>
        public Shell addShell(Shell parent, int nVertices, int nEdges, int nFaces)
        {
            Shell s = new Shell();
            s.model.parent = parent == null ? null : parent.model;
            m_shells.Add(s);
            return s;
        }

        /// <summary>
        /// The solid, or null as the kernel answers when a shell is not closed (every edge must
        /// border exactly two face loops, in opposite directions).
        /// </summary>
        public unsafe EllanoBrepsSolid createSolid()
        {
            EllanoBrepsModel.Solid solid = new EllanoBrepsModel.Solid();
            foreach (Shell s in m_shells)
            {
                Dictionary<long, int> uses = new Dictionary<long, int>();
                foreach (EllanoBrepsModel.Face f in s.model.faces)
                {
                    for (int i = 0; i < f.loop.Length; i++)
                    {
                        long key = (long)f.loop[i] << 32 | (uint)f.loop[(i + 1) % f.loop.Length];
                        int c;
                        uses.TryGetValue(key, out c);
                        uses[key] = c + 1;
                    }
                }
                if (s.model.faces.Count == 0)
                    return null;
                foreach (KeyValuePair<long, int> u in uses)
                {
                    long back = (u.Key & 0xFFFFFFFFL) << 32 | (uint)(u.Key >> 32);
                    int c;
                    uses.TryGetValue(back, out c);
                    if (u.Value != 1 || c != 1)
                        return null;
                }
                s.model.solid = solid;
                solid.shells.Add(s.model);
            }
            if (solid.shells.Count == 0)
                return null;
            return new EllanoBrepsSolid((SolidHandle*)EllanoBrepsModel.HandleOf(solid));
        }

        /// <summary>The planar face bounded by the loop (plane through its first point).</summary>
        public static Ellano3dCurveBoundedSurface PlanarFace(List<Ellano3dPoint> loop)
        {
            double[] n = new double[3];
            for (int i = 0; i < loop.Count; i++)
            {
                Ellano3dPoint a = loop[i], b = loop[(i + 1) % loop.Count];
                n[0] += (a.y - b.y) * (a.z + b.z);
                n[1] += (a.z - b.z) * (a.x + b.x);
                n[2] += (a.x - b.x) * (a.y + b.y);
            }
            Ellano3dAxis2Placement ax = new Ellano3dAxis2Placement(loop[0], new Ellano3dPoint(n[0], n[1], n[2]).unitVector(), loop[1] - loop[0]);
            List<EllanoPoint> uv = new List<EllanoPoint>(loop.Count);
            foreach (Ellano3dPoint p in loop)
            {
                Ellano3dPoint l = ax.localOf(p);
                uv.Add(new Ellano2dPoint(l.x, l.y));
            }
            Ellano2dPolyline pl = new Ellano2dPolyline(uv, true);
            List<EllanoTrimmedCurve> segs = new List<EllanoTrimmedCurve> { Ellano2dTrimmedCurve.StartIncrease(pl, 0.0, uv.Count) };
            return new Ellano3dCurveBoundedSurface(new Ellano3dPlane(ax), new Ellano2dCompositeCurve(segs, true), null);
        }
    }
}

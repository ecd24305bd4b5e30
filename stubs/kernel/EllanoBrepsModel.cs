// Stand-in for the native B-rep kernel's data: solids of shells, each shell with its vertices,
// faces (vertex loops on a surface; a face with a parent is a hole of it) and the edges the loops
// share. Volumes come from the loops (planar faces, divergence theorem). Booleans and slicing
// are done in EllanoBrepsSolid through the library's polyhedral booleans.
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    internal static class EllanoBrepsModel
    {
        static readonly Dictionary<object, IntPtr> s_handles = new Dictionary<object, IntPtr>();

        /// <summary>The one handle of a B-rep object (made on first use); null for null.</summary>
        internal static unsafe void* HandleOf(object o)
        {
            if (o == null)
                return null;
            lock (s_handles)
            {
                IntPtr h;
                if (!s_handles.TryGetValue(o, out h))
                {
                    h = EllanoKernel.Add(o);
                    s_handles[o] = h;
                }
                return h.ToPointer();
            }
        }

        internal static void Release(object o)
        {
            lock (s_handles)
            {
                IntPtr h;
                if (s_handles.TryGetValue(o, out h))
                {
                    EllanoKernel.Free(h);
                    s_handles.Remove(o);
                }
            }
        }

        internal sealed class Solid
        {
            internal List<Shell> shells = new List<Shell>();
            internal IntPtr applData;

            internal void free()
            {
                foreach (Shell s in shells)
                    s.free();
                Release(this);
            }

            /// <summary>Enclosed volume: the sum over shells (an inner shell is oriented inwards).</summary>
            internal double volume()
            {
                double v = 0.0;
                foreach (Shell s in shells)
                    v += s.signedVolume();
                return Math.Abs(v);
            }
        }

        internal sealed class Shell
        {
            internal Solid solid;
            internal Shell parent;
            internal List<Ellano3dPoint> vertices = new List<Ellano3dPoint>();
            internal List<Face> faces = new List<Face>();
            internal Dictionary<long, Edge> edges = new Dictionary<long, Edge>();
            internal List<Vertex> vertexObjects = new List<Vertex>();

            internal Vertex addVertex(Ellano3dPoint p)
            {
                Vertex v = new Vertex { shell = this, index = vertices.Count };
                vertices.Add(p);
                vertexObjects.Add(v);
                return v;
            }

            internal Face addFace(EllanoSurface surface, int[] loop, Face parent)
            {
                Face f = new Face { shell = this, surface = surface, loop = (int[])loop.Clone(), parent = parent };
                faces.Add(f);
                for (int i = 0; i < loop.Length; i++)
                {
                    int a = loop[i], b = loop[(i + 1) % loop.Length];
                    long key = (long)Math.Min(a, b) << 32 | (uint)Math.Max(a, b);
                    if (!edges.ContainsKey(key))
                        edges[key] = new Edge { shell = this, v0 = a, v1 = b };
                }
                return f;
            }

            /// <summary>
            /// Divergence theorem over the face loops. A hole counts against its face: it is
            /// subtracted when its loop turns the same way as the face's.
            /// </summary>
            internal double signedVolume()
            {
                double v = 0.0;
                foreach (Face f in faces)
                {
                    double fv = loopVolume(f.loop);
                    if (f.parent != null)
                    {
                        double[] nf = loopNormal(f.parent.loop), nh = loopNormal(f.loop);
                        if (nf[0] * nh[0] + nf[1] * nh[1] + nf[2] * nh[2] > 0.0)
                            fv = -fv;
                    }
                    v += fv;
                }
                return v;
            }

            double loopVolume(int[] loop)
            {
                double v = 0.0;
                Ellano3dPoint o = vertices[loop[0]];
                for (int i = 1; i + 1 < loop.Length; i++)
                {
                    Ellano3dPoint a = vertices[loop[i]], b = vertices[loop[i + 1]];
                    v += o.dotProduct(a.crossProduct(b)) / 6.0;
                }
                return v;
            }

            internal double[] loopNormal(int[] loop)
            {
                double[] n = new double[3];
                for (int i = 0; i < loop.Length; i++)
                {
                    Ellano3dPoint a = vertices[loop[i]], b = vertices[loop[(i + 1) % loop.Length]];
                    n[0] += (a.y - b.y) * (a.z + b.z);
                    n[1] += (a.z - b.z) * (a.x + b.x);
                    n[2] += (a.x - b.x) * (a.y + b.y);
                }
                return n;
            }

            internal void free()
            {
                foreach (Face f in faces) Release(f);
                foreach (Edge e in edges.Values) Release(e);
                foreach (Vertex v in vertexObjects) Release(v);
                Release(this);
            }
        }

        internal sealed class Face
        {
            internal Shell shell;
            internal EllanoSurface surface;
            internal int[] loop;
            internal Face parent;

            internal bool hasSide(int a, int b)
            {
                for (int i = 0; i < loop.Length; i++)
                {
                    int p = loop[i], q = loop[(i + 1) % loop.Length];
                    if ((p == a && q == b) || (p == b && q == a))
                        return true;
                }
                return false;
            }
        }

        internal sealed class Edge
        {
            internal Shell shell;
            internal int v0, v1;
        }

        internal sealed class Vertex
        {
            internal Shell shell;
            internal int index;
        }

        /// <summary>The links of a B-rep curve: its 3D, P and Q curves and its three half-edges.</summary>
        internal sealed class CurveLinks
        {
            internal EllanoCurve curve3, curveP, curveQ;
            internal Edge edge3, edgeP, edgeQ;
        }
    }
}

// Stand-in for SGSceneGraph, the native scene graph behind the OpenGL renderer. Nothing is
// rendered: it records what the library hands it (meshes and line sets per object, groups,
// lights) and keeps the shared line buffer that GbGraphicsWork.writeLines fills; a draw of the
// model drops what it did not add again. Picking through the renderer finds nothing here (null),
// so callers fall back to their graphics picks. Export (.fbx) writes the recorded meshes, lines
// and light count as plain text instead; an archive (writeObject) holds them in binary.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Dramelia.StPL;

namespace Dramelia
{
    public enum SGLineBufferStyle
    {
        Lines = 0,
        LineStrip = 1
    }

    public unsafe class SGSceneGraph : IDisposable
    {
        /// <summary>One mesh or line set created from the buffers, and the object it was added for.</summary>
        public class Record
        {
            public object Owner;
            public bool IsLine;
            public GraphicsPen Pen;
            public GbMaterial Material;
            public Ge3dPoint[] Points;
            public bool Drawn;
        }

        public GbModel m_model;
        public bool m_simplifyBox;
        public static bool UseMeshEdgeFlag = true;
        public readonly List<Record> Records = new List<Record>();
        public readonly List<GbLight> Lights = new List<GbLight>();
        public int GroupDepth;
        private bool m_live;
        private readonly List<GbLight> m_drawnLights = new List<GbLight>();

        private static readonly List<Ge3dPoint> s_lineBuffer = new List<Ge3dPoint>();
        private static ulong s_lineBufferCapacity;
        private static SGLineBufferStyle s_lineBufferStyle;

        public SGSceneGraph(GbModel model) { m_model = model; }

        public static ulong GetLineBufferSize() { return (ulong)s_lineBuffer.Count; }
        public static ulong GetLineBufferCapacity() { return s_lineBufferCapacity; }
        public static void SetLineBufferCapacity(ulong capacity) { s_lineBufferCapacity = capacity; }

        /// <summary>Cuts the line buffer to size vertices (0 empties it).</summary>
        public static void SetLineBufferSize(ulong size)
        {
            if (size < (ulong)s_lineBuffer.Count) s_lineBuffer.RemoveRange((int)size, s_lineBuffer.Count - (int)size);
        }

        public static void SetLineBufferStyle(SGLineBufferStyle style) { s_lineBufferStyle = style; }

        /// <summary>Appends one line (two vertices) to the shared line buffer.</summary>
        public static void AddLineBuffer(ref Ge3dPoint p1, ref Ge3dPoint p2)
        {
            s_lineBuffer.Add(p1);
            s_lineBuffer.Add(p2);
            if ((ulong)s_lineBuffer.Count > s_lineBufferCapacity) s_lineBufferCapacity = (ulong)s_lineBuffer.Count;
        }

        // A mesh handle is a number cast to a pointer (never dereferenced); it is given out by
        // Create* and taken back by Add*.
        private readonly Dictionary<long, Record> m_handles = new Dictionary<long, Record>();
        private long m_lastHandle;

        private SgMesh* newRecord(Record r)
        {
            m_handles[++m_lastHandle] = r;
            return (SgMesh*)new IntPtr(m_lastHandle).ToPointer();
        }

        private Record record(SgMesh* mesh)
        {
            long id = new IntPtr(mesh).ToInt64();
            Record r;
            if (!m_handles.TryGetValue(id, out r)) return null;
            m_handles.Remove(id);
            return r;
        }

        /// <summary>A line set from the line buffer's contents (null when it is empty).</summary>
        public SgMesh* CreateSGLines(GraphicsPen pen)
        {
            if (s_lineBuffer.Count == 0) return null;
            return newRecord(new Record { IsLine = true, Pen = pen, Points = s_lineBuffer.ToArray() });
        }

        /// <summary>A triangle mesh from the helper's vertices (null when it has none).</summary>
        public SgMesh* CreateSGMesh(GraphicsPen pen, GbMaterial material, SGMeshHelperWrap helper, bool isTrimmedSurface)
        {
            if (helper == null || helper.Vertices.Count == 0) return null;
            return newRecord(new Record { Pen = pen, Material = material, Points = helper.Vertices.ToArray() });
        }

        public void AddMesh(object owner, SgMesh* mesh) { add(owner, record(mesh)); }
        public void AddLine(object owner, SgMesh* lines) { add(owner, record(lines)); }

        // An object's new mesh (or line set) replaces the one it added before.
        private void add(object owner, Record r)
        {
            if (r == null) return;
            Records.RemoveAll(o => ReferenceEquals(o.Owner, owner) && o.IsLine == r.IsLine);
            r.Owner = owner;
            r.Drawn = true;
            Records.Add(r);
        }

        public void BeginGroup2(object owner) { GroupDepth++; }
        public void BeginMotionGroup(object owner, Ge3dPoint rotate, Ge3dPoint center) { GroupDepth++; }
        public void BeginSymbolGroup(object owner, Ge3dPoint angle, Ge3dPoint position) { GroupDepth++; }
        public void EndGroup() { if (GroupDepth > 0) GroupDepth--; }
        public void BeginSimplifyBox() { m_simplifyBox = true; }
        public void EndSimplifyBox() { m_simplifyBox = false; }

        // Lights are kept by reference: two lights of equal value are both lights.
        public void AddLight(GbLight light)
        {
            if (!Lights.Exists(l => ReferenceEquals(l, light))) Lights.Add(light);
            if (!m_drawnLights.Exists(l => ReferenceEquals(l, light))) m_drawnLights.Add(light);
        }

        public void DrawBegin(GbView view, RenderingMode mode) { GroupDepth = 0; }

        public void DrawEnd(GbView view) { }

        /// <summary>
        /// The model has been drawn (GlRenderingContext.renderComposite, after GbModel.lightingOn):
        /// what was not added since the model's last draw, such as a removed object, is dropped.
        /// </summary>
        public void EndModelDraw()
        {
            Records.RemoveAll(r => !r.Drawn);
            Records.ForEach(r => r.Drawn = false);
            Lights.RemoveAll(l => !m_drawnLights.Exists(d => ReferenceEquals(d, l)));
            m_drawnLights.Clear();
        }

        public bool IsAtmosphere() { return false; }
        public bool IsLive() { return m_live; }
        public void StartLive() { m_live = true; }
        public void StopLive() { m_live = false; }

        /// <summary>Diffuse colour of a native shape: there are no native shapes here, so none.</summary>
        public static bool GetShapeColor(IntPtr shapePtr, out System.Drawing.Color color) { color = System.Drawing.Color.Empty; return false; }

        /// <summary>Mesh of a native shape: there are no native shapes here, so none.</summary>
        public static bool GetShapeMesh(IntPtr shapePtr, out Ge3dPoint[] points, out List<int[]> faces, out Ge2dPoint[] texCoords)
        {
            points = null; faces = null; texCoords = null;
            return false;
        }

        public PickingInfo PickScreen(GlRenderingContext rc, int x, int y, ref Ge3dPoint position, ref Ge3dPoint normal) { return null; }
        public List<PickingInfo> PickByRender(GlRenderingContext rc, int x, int y, int width, int height) { return null; }
        public PickingInfo PickWorld(GlRenderingContext rc, Ge3dPoint origin, Ge3dPoint direction, ref Ge3dPoint hit) { return null; }

        /// <summary>
        /// Version 1; the records (line or mesh, point count, points); the lights (type, ARGB colour,
        /// intensity, position, direction). A version 0 archive holds nothing.
        /// </summary>
        public void writeObject(ObjectWriter writer)
        {
            writer.write7BitEncodedInt(1);
            writer.write7BitEncodedInt(Records.Count);
            foreach (Record r in Records)
            {
                writer.write(r.IsLine);
                writer.write7BitEncodedInt(r.Points.Length);
                foreach (Ge3dPoint p in r.Points) p.writeTo(writer.writer);
            }
            writer.write7BitEncodedInt(Lights.Count);
            foreach (GbLight l in Lights)
            {
                writer.write(l.GetType().FullName);
                writer.write(l.color.ToArgb());
                writer.write(l.intensity);
                l.position.writeTo(writer.writer);
                l.direction.writeTo(writer.writer);
            }
        }

        public void readFrom(BinaryReader reader)
        {
            Records.Clear();
            Lights.Clear();
            if (StObject.Read7BitEncodedInt(reader) == 0) return;
            for (int n = StObject.Read7BitEncodedInt(reader); n > 0; n--)
            {
                Record r = new Record { IsLine = reader.ReadBoolean(), Points = new Ge3dPoint[StObject.Read7BitEncodedInt(reader)] };
                for (int i = 0; i < r.Points.Length; i++) r.Points[i].readFrom(reader);
                Records.Add(r);
            }
            for (int n = StObject.Read7BitEncodedInt(reader); n > 0; n--)
            {
                GbLight l = (GbLight)Activator.CreateInstance(typeof(GbLight).Assembly.GetType(StObject.ReadString(reader)));
                l.color = System.Drawing.Color.FromArgb(reader.ReadInt32());
                l.intensity = reader.ReadDouble();
                Ge3dPoint p = new Ge3dPoint(), d = new Ge3dPoint();
                p.readFrom(reader);
                d.readFrom(reader);
                l.position = p;
                l.direction = d;
                Lights.Add(l);
            }
        }

        /// <summary>
        /// Export. The native exporter's format is not available, so the recorded scene is written
        /// as plain text: a header, one line per mesh or line set (kind, point count, x y z of each
        /// point), then the light count. False when the file cannot be written.
        /// </summary>
        public bool save(string filename)
        {
            try
            {
                using (StreamWriter w = new StreamWriter(filename))
                {
                    w.WriteLine("SG-STANDIN 1");
                    foreach (Record r in Records)
                    {
                        w.Write((r.IsLine ? "lines " : "mesh ") + r.Points.Length.ToString(CultureInfo.InvariantCulture));
                        foreach (Ge3dPoint p in r.Points)
                            w.Write(" " + p.x.ToString("R", CultureInfo.InvariantCulture) + " " + p.y.ToString("R", CultureInfo.InvariantCulture) + " " + p.z.ToString("R", CultureInfo.InvariantCulture));
                        w.WriteLine();
                    }
                    w.WriteLine("lights " + Lights.Count.ToString(CultureInfo.InvariantCulture));
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            m_handles.Clear();
            Records.Clear();
            Lights.Clear();
            m_drawnLights.Clear();
        }
    }
}

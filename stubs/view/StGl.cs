// Stand-in for StGl, the host's OpenGL/GLU wrapper. There is no GL here: state calls only keep
// the little state the library reads back (matrix depth, current colour, line width); drawing
// calls count the vertices sent between Begin and End so a caller can see that something was drawn.
namespace Dramelia
{
    public static unsafe class StGl
    {
        public static int MatrixDepth;
        public static int VertexCount;
        public static float LineWidthValue = 1f;
        public static float[] CurrentColor = { 1f, 1f, 1f, 1f };
        private static bool s_inBegin;

        public static void Enable(uint cap) { }
        public static void Disable(uint cap) { }
        public static void MatrixMode(uint mode) { }
        public static void LoadIdentity() { }
        public static void Ortho(double left, double right, double bottom, double top) { }
        public static void Translatef(float x, float y, float z) { }
        public static void Translated(double x, double y, double z) { }
        public static void PushMatrix() { MatrixDepth++; }
        public static void PopMatrix() { if (MatrixDepth > 0) MatrixDepth--; }
        public static void Color4f(float r, float g, float b, float a) { CurrentColor = new[] { r, g, b, a }; }
        public static void LineWidth(float width) { LineWidthValue = width; }
        public static void PointSize(float size) { }
        public static void Begin(uint mode) { s_inBegin = true; }
        public static void End() { s_inBegin = false; }
        public static void Vertex2i(int x, int y) { if (s_inBegin) VertexCount++; }
        public static void Vertex3f(float x, float y, float z) { if (s_inBegin) VertexCount++; }
        public static void Vertex3d(double x, double y, double z) { if (s_inBegin) VertexCount++; }
        public static DisplayListHandle* NewQuadric() { return null; }
        public static void QuadricDrawStyle(DisplayListHandle* quadric, uint style) { }
        public static void Sphere(DisplayListHandle* quadric, double radius, int slices, int stacks) { }
        public static void DeleteQuadric(DisplayListHandle* quadric) { }
    }
}

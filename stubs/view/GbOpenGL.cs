// Stand-in for GbOpenGL, the host's thin OpenGL entry points used by markers. Forwards to the
// StGl stand-in (no GL here).
namespace Dramelia
{
    public static class GbOpenGL
    {
        public static void glColor4f(float r, float g, float b, float a) { StGl.Color4f(r, g, b, a); }
        public static void glPointSize(float size) { StGl.PointSize(size); }
        public static void glBegin(uint mode) { StGl.Begin(mode); }
        public static void glEnd() { StGl.End(); }
        public static void glVertex3f(float x, float y, float z) { StGl.Vertex3f(x, y, z); }
    }
}

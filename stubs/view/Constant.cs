// Stand-in for the OpenGL/GLU/GDI constant wrapper of the host: the standard values of the
// constants the library passes to StGl, StGDI and the Module1 GL calls.
namespace Dramelia
{
    public static class Constant
    {
        public const uint GL_POINTS = 0x0000;
        public const uint GL_LINE_STRIP = 0x0003;
        public const uint GL_TRIANGLES = 0x0004;
        public const uint GL_LINE_SMOOTH = 0x0B20;
        public const uint GL_LINE_STIPPLE = 0x0B24;
        public const uint GL_DEPTH_TEST = 0x0B71;
        public const uint GL_POLYGON_OFFSET_FILL = 0x8037;
        public const uint GL_MODELVIEW = 0x1700;
        public const uint GL_PROJECTION = 0x1701;
        public const uint GLU_LINE = 100011;
        public const uint SRCCOPY = 0x00CC0020;
    }
}

// Stand-in for the native entries of Module1 that reach OpenGL, GLU, user32 and the C runtime:
// gl* state calls (no GL here: they do nothing), glLightModelf/glLightf (a), GetKeyState (reads
// the Win32 stand-in's key table), and a managed replacement of malloc (c), free (e) and
// gluScaleImage (a, box-filtered rescale of byte images).
using System;
using System.Runtime.InteropServices;
using Dramelia;

internal partial class Module1
{
    internal static void glEnable(uint cap) { StGl.Enable(cap); }
    internal static void glDisable(uint cap) { StGl.Disable(cap); }
    internal static void glLineWidth(float width) { StGl.LineWidth(width); }
    internal static void glLineStipple(int factor, ushort pattern) { }
    internal static void glColor4f(float r, float g, float b, float a) { StGl.Color4f(r, g, b, a); }
    internal static void glPolygonMode(uint face, uint mode) { }

    /// <summary>glLightModelf.</summary>
    internal static void a(uint pname, float value) { }

    /// <summary>glLightf.</summary>
    internal static void a(uint light, uint pname, float value) { }

    /// <summary>user32 GetKeyState.</summary>
    internal static short GetKeyState(int vk) { return Win32.GetKeyState(vk); }

    /// <summary>malloc.</summary>
    internal static unsafe void* c(ulong size) { return Marshal.AllocHGlobal(new IntPtr((long)size)).ToPointer(); }

    /// <summary>free.</summary>
    internal static unsafe void e(byte* block) { if (block != null) Marshal.FreeHGlobal(new IntPtr(block)); }

    /// <summary>
    /// gluScaleImage for unsigned-byte images (GL_RGB 6407: 3 bytes, GL_RGBA 6408: 4 bytes, else 1
    /// per pixel): each output pixel averages the input pixels its area covers. Returns 0, or
    /// GLU_INVALID_ENUM (100900) for another data type.
    /// </summary>
    internal static unsafe int a(uint format, int widthIn, int heightIn, uint typeIn, byte* dataIn, int widthOut, int heightOut, uint typeOut, byte* dataOut)
    {
        if (typeIn != 5121u || typeOut != 5121u) return 100900;
        int comps = format == 6407u ? 3 : format == 6408u ? 4 : 1;
        if (widthIn <= 0 || heightIn <= 0 || widthOut <= 0 || heightOut <= 0) return 0;
        double sx = (double)widthIn / widthOut, sy = (double)heightIn / heightOut;
        double[] sum = new double[comps];
        for (int y = 0; y < heightOut; y++)
        {
            int y0 = (int)(y * sy), y1 = Math.Max(y0 + 1, Math.Min(heightIn, (int)Math.Ceiling((y + 1) * sy)));
            for (int x = 0; x < widthOut; x++)
            {
                int x0 = (int)(x * sx), x1 = Math.Max(x0 + 1, Math.Min(widthIn, (int)Math.Ceiling((x + 1) * sx)));
                Array.Clear(sum, 0, comps);
                int n = 0;
                for (int yy = y0; yy < y1; yy++)
                    for (int xx = x0; xx < x1; xx++, n++)
                        for (int k = 0; k < comps; k++) sum[k] += dataIn[(yy * widthIn + xx) * comps + k];
                for (int k = 0; k < comps; k++) dataOut[(y * widthOut + x) * comps + k] = (byte)(sum[k] / n + 0.5);
            }
        }
        return 0;
    }
}

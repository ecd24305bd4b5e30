// Stand-in for StGDI, the host's gdi32 wrapper on pointer handles (BitBlt, memory DCs, ROP2,
// viewport origin). No GDI here: every call accepts null handles and does nothing; the object
// calls return null, as GDI does on failure.
namespace Dramelia
{
    public static unsafe class StGDI
    {
        public static bool BitBlt(DeviceContextHandle* dst, int x, int y, int w, int h, DeviceContextHandle* src, int sx, int sy, uint rop) { return false; }
        public static bool StretchBlt(DeviceContextHandle* dst, int x, int y, int w, int h, DeviceContextHandle* src, int sx, int sy, int sw, int sh, uint rop) { return false; }
        public static bool GdiFlush() { return true; }
        public static void* SelectObject(DeviceContextHandle* dc, void* obj) { return null; }
        public static bool DeleteObject(void* obj) { return obj != null; }
        public static bool DeleteDC(DeviceContextHandle* dc) { return dc != null; }
        public static DeviceContextHandle* CreateCompatibleDC(DeviceContextHandle* dc) { return null; }
        public static BitmapHandle* CreateDIBSection(DeviceContextHandle* dc, int width, int height, byte** bits) { *bits = null; return null; }
        public static int SetStretchBltMode(DeviceContextHandle* dc, int mode) { return 0; }
        public static int SetROP2(DeviceContextHandle* dc, int rop) { return 0; }
        public static bool SetViewportOrgEx(DeviceContextHandle* dc, int x, int y, void* old) { return false; }
    }
}

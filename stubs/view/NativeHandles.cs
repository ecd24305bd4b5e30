// Stand-in for the native handle types of the Win32/GDI/OpenGL hosts and the scene graph:
// opaque structs used only through pointers (HWND, HDC, HBITMAP, GLUquadric, native SG mesh and
// mesh helper). They carry no data.
namespace Dramelia
{
    public struct WindowHandle { }
    public struct DeviceContextHandle { }
    public struct BitmapHandle { }
    public struct DisplayListHandle { }
    public struct SgMesh { }
    public struct SGMeshHelper { }
}

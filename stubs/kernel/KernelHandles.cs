// Stand-in for the native kernel's opaque object types. A pointer to one of these is a handle
// into the managed object table (EllanoKernel); nothing dereferences it, so the structs are empty.
namespace Dramelia.Ellano
{
    public struct NativeEntity { }
    public struct PolylineBoundedHandle { }
    public struct SurfaceHandle { }
    public struct NativeTrimmedCurve { }
    public struct NativeCompositeCurve { }
    public struct NativePolyline { }
    public struct NativeCurve { }
    public struct SolidHandle { }
    public struct ShellHandle { }
    public struct ExtRepHandle { }
    public struct BrepEdgeHandle { }
    public struct BrepVertexHandle { }
    public struct BrepFaceHandle { }

    /// <summary>Turning sense of a closed 2D polyline, as the kernel reports it.</summary>
    public enum Orientation
    {
        Unknown = 0,
        Clockwise = 1,
        CounterClockwise = 2,
    }
}

// Stand-in for the native data blocks of the QUADAREL mesh-wrapping library. Each block holds a
// GC handle to the managed object that does the work in Module1.Quadarel.cs: fg = a set of
// triangles, LayoutBlock136 = the voxel grid of thick triangles, NativeOctree = a cell region.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct fg { internal long handle; }
[StructLayout(LayoutKind.Sequential, Size = 136)] internal struct LayoutBlock136 { internal long handle; }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct NativeOctree { internal long handle; }

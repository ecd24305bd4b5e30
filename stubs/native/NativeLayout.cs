// Stand-in for the native layout blocks of the C++/CLI module: fixed-size byte blocks that the
// mixed-mode glue in Module1 reads as raw memory (first 8 bytes = pointer or GC handle value).
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct LayoutBlock8C { internal long value; }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct LayoutBlock8G { internal long value; }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct LayoutBlock8H { internal long value; }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct LayoutBlock16A { internal long first; internal long second; }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct LayoutBlock16B { internal long first; internal long second; }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct LayoutBlock24A { internal long first; }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct LayoutBlock24B { internal long first; }
[StructLayout(LayoutKind.Sequential, Size = 56)] internal struct LayoutBlock56 { internal long first; }
[StructLayout(LayoutKind.Sequential, Size = 88)] internal struct LayoutBlock88 { internal long first; }

/// <summary>A native vector record (begin, end, capacity end), 24 bytes like LayoutBlock24B.</summary>
internal unsafe struct MemoryRecord
{
    internal byte* begin;
    internal byte* end;
    internal byte* capacity;
}

// Stand-in for the native records of the C++/CLI module that Module1 resets or fills: the pen
// point record, the 24-byte style records, the line-stipple record and the holder entries.
using System.Runtime.InteropServices;

/// <summary>A point with the pen index it was stored for (-1 = none).</summary>
internal struct PointRecord
{
    internal double x, y, z;
    internal int index;
}

[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct LvRecord { internal long first; }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct LwRecord { internal long first; }

/// <summary>OpenGL line stipple: pattern, mask and repeat factor, each with an in-use flag.</summary>
internal struct StipplePatternRecord
{
    internal ushort pattern;
    internal ushort mask;
    internal ushort factor;
    internal bool patternUsed;
    internal bool maskUsed;
    internal bool factorUsed;
}

internal static class J2Holder
{
    internal struct J2Handle { internal long value; }
    internal struct J2Record { internal long value; }
}

internal static class LoHolder
{
    internal struct LoHandle { internal long value; }
    internal struct LoRecord { internal long value; }
}

internal static class LnHolder
{
    internal struct LnHandle { internal long value; }
    internal struct LnRecord { internal long value; }
}

// Stand-in for the native side of the C++/CLI module Module1: C runtime calls (free,
// ctype, modf/pow, last error and its text), the record helpers that Module1's managed code
// calls under obfuscated names, and the mixed-mode start-up state (CRT tables, loader flags).
// The start-up calls have no native runtime to start or stop here; the rest does the real work.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Dramelia;

internal partial class Module1
{
    #region C runtime
    /// <summary>free.</summary>
    internal unsafe static void c(void* pointer)
    {
        if (pointer != null) Marshal.FreeHGlobal((IntPtr)pointer);
    }

    /// <summary>Sized operator delete.</summary>
    internal unsafe static void c(void* pointer, ulong size)
    {
        c(pointer);
    }

    /// <summary>Frees a native block given by its address value.</summary>
    internal unsafe static void e(long address)
    {
        if (address != 0L) Marshal.FreeHGlobal(new IntPtr(address));
    }

    /// <summary>modf: returns the fraction and stores the whole part, both with the sign of value.</summary>
    internal unsafe static double a(double value, double* whole)
    {
        double w = Math.Truncate(value);
        *whole = w;
        return value - w;
    }

    /// <summary>pow(double, int).</summary>
    internal static double a(double x, int n)
    {
        return Math.Pow(x, n);
    }

    /// <summary>isalpha for codes beyond the 8-bit table.</summary>
    internal static int g(int code)
    {
        return (code >= 0 && code <= 0xFFFF && char.IsLetter((char)code)) ? 1 : 0;
    }

    /// <summary>isdigit.</summary>
    internal static int h(char ch)
    {
        return (ch >= '0' && ch <= '9') ? 1 : 0;
    }

    internal static int IsDigit(int ch)
    {
        return (ch >= '0' && ch <= '9') ? 1 : 0;
    }

    /// <summary>tolower.</summary>
    internal static int f(char ch)
    {
        return char.ToLowerInvariant(ch);
    }

    /// <summary>GetLastError.</summary>
    internal static uint y()
    {
        return (uint)Marshal.GetLastWin32Error();
    }

    private static readonly Dictionary<int, IntPtr> errorTexts = new Dictionary<int, IntPtr>();

    /// <summary>strerror-like: the system text of an error code, kept for the life of the process.</summary>
    internal unsafe static sbyte* d(int code)
    {
        lock (errorTexts)
        {
            IntPtr text;
            if (!errorTexts.TryGetValue(code, out text))
            {
                text = Marshal.StringToHGlobalAnsi(new Win32Exception(code).Message);
                errorTexts[code] = text;
            }
            return (sbyte*)text;
        }
    }
    #endregion

    #region records
    internal unsafe static void a(NativeRecord* target, NativeRecord* source)
    {
        *target = *source;
    }

    internal unsafe static void a(PointRecord* record, Ge3dPoint point, int index)
    {
        record->x = point.x;
        record->y = point.y;
        record->z = point.z;
        record->index = index;
    }

    internal unsafe static void b(LayoutBlock24A* block)
    {
        *block = default(LayoutBlock24A);
    }

    internal unsafe static void a(LayoutBlock16B* block)
    {
        *block = default(LayoutBlock16B);
    }

    internal unsafe static void a(StipplePatternRecord* record, ushort pattern) { record->pattern = pattern; }
    internal unsafe static void b(StipplePatternRecord* record, ushort mask) { record->mask = mask; }
    internal unsafe static void c(StipplePatternRecord* record, ushort factor) { record->factor = factor; }
    internal unsafe static void a(StipplePatternRecord* record) { record->patternUsed = true; }
    internal unsafe static void b(StipplePatternRecord* record) { record->maskUsed = true; }
    internal unsafe static void c(StipplePatternRecord* record) { record->factorUsed = true; }

    internal unsafe static void a(J2Holder.J2Record* record) { *record = default(J2Holder.J2Record); }
    internal unsafe static void a(LoHolder.LoRecord* record) { *record = default(LoHolder.LoRecord); }
    internal unsafe static void a(LnHolder.LnRecord* record) { *record = default(LnHolder.LnRecord); }

    /// <summary>Vector assignment: target gets its own copy of the source bytes.</summary>
    internal unsafe static void a(MemoryRecord* target, MemoryRecord* source)
    {
        if (target == source) return;
        agn((LayoutBlock24B*)target);
        long size = source->end - source->begin;
        if (size > 0)
        {
            byte* data = (byte*)c((ulong)size);
            Buffer.MemoryCopy(source->begin, data, size, size);
            target->begin = data;
            target->end = data + size;
            target->capacity = data + size;
        }
    }

    internal unsafe static void aej(MemoryRecord* target, MemoryRecord* source)
    {
        a(target, source);
    }

    /// <summary>Vector destructor: frees the bytes and empties the record.</summary>
    internal unsafe static void agn(LayoutBlock24B* block)
    {
        MemoryRecord* record = (MemoryRecord*)block;
        c(record->begin);
        *record = default(MemoryRecord);
    }

    /// <summary>Content hash of a bitmap (size and 32-bit pixels, FNV-1a).</summary>
    internal static ulong a(Bitmap bitmap)
    {
        ulong hash = 14695981039346656037UL;
        if (bitmap == null) return hash;
        int w = bitmap.Width, h = bitmap.Height;
        hash = (hash ^ (uint)w) * 1099511628211UL;
        hash = (hash ^ (uint)h) * 1099511628211UL;
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            byte[] row = new byte[w * 4];
            for (int i = 0; i < h; i++)
            {
                Marshal.Copy(data.Scan0 + i * data.Stride, row, 0, row.Length);
                foreach (byte value in row) hash = (hash ^ value) * 1099511628211UL;
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
        return hash;
    }
    #endregion

    #region shared statics
    /// <summary>Last vertex added by GbChar.AddVertex.</summary>
    internal static Ge2dPoint pf;
    /// <summary>Area bits and direction of the last slanted linear dimension (never set elsewhere: 0 and zero vector).</summary>
    internal static int pt;
    internal static Ge3dPoint ps;
    #endregion

    #region mixed-mode start-up state
    internal static uint s4;
    internal static bool re, rk, rc, ri, rh;
    internal static ns s0;
    internal static int rg, q5, rf, r6;
    internal static nu rj, q7, rl, rb;
    internal static long r5;
    internal unsafe static delegate*<void>* r2, r4, r7, r9;
    internal static ulong r3, r8;

    internal static bool bp() { return AppDomain.CurrentDomain.IsDefaultAppDomain(); }
    internal static bool bo() { return !AppDomain.CurrentDomain.IsDefaultAppDomain(); }
    internal static void bl() { }
    internal static void aw() { }
    internal static void az() { }
    internal static void g() { }
    internal static void bc() { }
    internal unsafe static void d(LayoutBlock8G* handle) { }

    /// <summary>No pointer encoding here: the tables are never called back.</summary>
    internal unsafe static void* EncodePointer(void* pointer) { return pointer; }

    /// <summary>The stored lock object (GC handle in r5), or null.</summary>
    internal static object ba()
    {
        return r5 != 0L ? GCHandle.FromIntPtr(new IntPtr(r5)).Target : null;
    }

    internal static void a(object value)
    {
        a9();
        r5 = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToInt64();
    }

    internal static void a9()
    {
        if (r5 != 0L)
        {
            GCHandle.FromIntPtr(new IntPtr(r5)).Free();
            r5 = 0L;
        }
    }
    #endregion
}

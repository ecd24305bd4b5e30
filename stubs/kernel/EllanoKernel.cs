// Stand-in for the native geometry kernel's object memory: a kernel handle (the IntPtr or
// pointer that the wrappers pass around) is a key into this table of managed Ellano objects.
// Pointers are never dereferenced; handle 0 is null.
using System;
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    internal static class EllanoKernel
    {
        static readonly Dictionary<long, object> s_objects = new Dictionary<long, object>();
        static long s_next = 16;

        internal static IntPtr Add(object o)
        {
            if (o == null)
                return IntPtr.Zero;
            lock (s_objects)
            {
                s_next += 16;
                s_objects[s_next] = o;
                return new IntPtr(s_next);
            }
        }

        internal static object Get(IntPtr p)
        {
            object o;
            lock (s_objects)
                s_objects.TryGetValue(p.ToInt64(), out o);
            return o;
        }

        internal static unsafe object Get(void* p)
        {
            return Get(new IntPtr(p));
        }

        internal static unsafe T Get<T>(void* p) where T : class
        {
            return Get(new IntPtr(p)) as T;
        }

        internal static unsafe void* AddPtr(object o)
        {
            return Add(o).ToPointer();
        }

        internal static void Free(IntPtr p)
        {
            lock (s_objects)
                s_objects.Remove(p.ToInt64());
        }

        internal static unsafe void Free(void* p)
        {
            Free(new IntPtr(p));
        }
    }
}

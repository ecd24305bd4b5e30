// Stand-in for Win32, the host's user32 cursor and keyboard calls. No cursor resources exist
// here: LoadCursor hands out the resource number as the handle, SetCursor keeps the current one.
// The key state table takes the place of the live keyboard (GetKeyState).
using System;

namespace Dramelia
{
    public static unsafe class Win32
    {
        public static IntPtr CurrentCursor = IntPtr.Zero;
        private static readonly bool[] s_keyDown = new bool[256];

        public static IntPtr LoadCursor(IntPtr hInstance, int id) { return new IntPtr(id); }

        public static IntPtr SetCursor(void* cursor)
        {
            IntPtr old = CurrentCursor;
            CurrentCursor = new IntPtr(cursor);
            return old;
        }

        /// <summary>Presses (down) or releases a virtual key for GetKeyState.</summary>
        public static void SetKeyState(int vk, bool down) { s_keyDown[vk & 0xff] = down; }

        /// <summary>High bit set (negative) while the key is down, as user32 GetKeyState.</summary>
        public static short GetKeyState(int vk) { return s_keyDown[vk & 0xff] ? unchecked((short)0x8000) : (short)0; }
    }
}

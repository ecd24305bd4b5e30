// Stand-in for StWin32, the host's user32 window calls (invalidate, validate, update, focus,
// capture). No windows here: the calls only keep the window that holds focus and capture.
namespace Dramelia
{
    public static unsafe class StWin32
    {
        public static WindowHandle* Focus;
        public static WindowHandle* Capture;
        public static bool InvalidateRect(WindowHandle* hWnd, void* rect, bool erase) { return hWnd != null; }
        public static bool ValidateRect(WindowHandle* hWnd, void* rect) { return hWnd != null; }
        public static bool UpdateWindow(WindowHandle* hWnd) { return hWnd != null; }
        public static WindowHandle* SetFocus(WindowHandle* hWnd) { WindowHandle* old = Focus; Focus = hWnd; return old; }
        public static WindowHandle* SetCapture(WindowHandle* hWnd) { WindowHandle* old = Capture; Capture = hWnd; return old; }
        public static bool ReleaseCapture() { Capture = null; return true; }
    }
}

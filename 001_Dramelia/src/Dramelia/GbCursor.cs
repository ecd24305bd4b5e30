/*
 * Maps logical cursor identifiers to Win32 cursor handles, loads each handle only once, applies it
 * and remembers which one is active. SetCursor(CursorID) resolves an identifier to a resource
 * number, picking a second set of numbers for most snap and angle cursors under a Japanese UI
 * culture. It then loads the handle from this assembly's module or, for identifiers with no
 * mapping, from the system, and caches it by number. The last applied number is kept in shared
 * static state so the parameterless SetCursor and the wait-cursor pair can restore it later.
 * GetOSnapCursorID turns an object-snap mode and angle code into the identifier to pass to
 * SetCursor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dramelia
{
    public class GbCursor
    {
        /// <summary>
        /// Returns whatever Win32.SetCursor returns for the new handle; the unsafe context is
        /// needed only because the handle is handed over as a raw pointer.
        /// </summary>
        public static unsafe IntPtr SetCursor(CursorID id)
        {
            // Both the full "ja-JP" name and the neutral "ja" name count as Japanese; any other
            // culture, such as "en-US", takes the first branch of every ternary below.
            bool flag = System.Globalization.CultureInfo.CurrentUICulture.Name == "ja-JP";
            bool flag2 = System.Globalization.CultureInfo.CurrentUICulture.Name == "ja";
            bool flag3 = flag || flag2;
            IntPtr intPtr = IntPtr.Zero;
            // After the switch, -1 means no cursor should be loaded; any other value is a resource
            // number or a system cursor identifier.
            int num;
            switch (id)
            {
                case CursorID.Null:
                    {
                        // Null skips loading and leaves currentColerCode unchanged, so intPtr
                        // stays IntPtr.Zero and a zero handle is passed to Win32.SetCursor.
                        num = -1;
                        break;
                    }
                case CursorID.Hand:
                    {
                        num = 28658;
                        break;
                    }
                case CursorID.Infinity:
                    {
                        num = 28659;
                        break;
                    }
                case CursorID.Magnify:
                    {
                        num = 28661;
                        break;
                    }
                case CursorID.Reduce:
                    {
                        num = 28674;
                        break;
                    }
                case CursorID.Question:
                    {
                        num = 28673;
                        break;
                    }
                case CursorID.CrossHair:
                    {
                        num = 28655;
                        break;
                    }
                case CursorID.Dot:
                    {
                        num = 28656;
                        break;
                    }
                case CursorID.Endpoint:
                    {
                        // Culture-dependent case: Endpoint resolves to 28657 under a Japanese
                        // culture and to 28681 otherwise; the cases down to Angle90 follow the
                        // same pattern.
                        num = ((!flag3) ? 28681 : 28657);
                        break;
                    }
                case CursorID.Midpoint:
                    {
                        num = ((!flag3) ? 28683 : 28662);
                        break;
                    }
                case CursorID.Center:
                    {
                        num = ((!flag3) ? 28680 : 28654);
                        break;
                    }
                case CursorID.Quadrant:
                    {
                        num = ((!flag3) ? 28691 : 28672);
                        break;
                    }
                case CursorID.Intersection:
                    {
                        num = ((!flag3) ? 28682 : 28660);
                        break;
                    }
                case CursorID.Perpendicular:
                    {
                        num = ((!flag3) ? 28690 : 28670);
                        break;
                    }
                case CursorID.Tangent:
                    {
                        num = ((!flag3) ? 28692 : 28675);
                        break;
                    }
                case CursorID.Nearest:
                    {
                        num = ((!flag3) ? 28684 : 28663);
                        break;
                    }
                case CursorID.Nearest0:
                    {
                        num = ((!flag3) ? 28685 : 28664);
                        break;
                    }
                case CursorID.Nearest30:
                    {
                        num = ((!flag3) ? 28686 : 28665);
                        break;
                    }
                case CursorID.Nearest45:
                    {
                        num = ((!flag3) ? 28687 : 28666);
                        break;
                    }
                case CursorID.Nearest90:
                    {
                        num = ((!flag3) ? 28688 : 28667);
                        break;
                    }
                case CursorID.NearestGrid:
                    {
                        num = ((!flag3) ? 28689 : 28668);
                        break;
                    }
                case CursorID.Angle0:
                    {
                        num = ((!flag3) ? 28676 : 28650);
                        break;
                    }
                case CursorID.Angle30:
                    {
                        num = ((!flag3) ? 28677 : 28651);
                        break;
                    }
                case CursorID.Angle45:
                    {
                        num = ((!flag3) ? 28678 : 28652);
                        break;
                    }
                case CursorID.Angle90:
                    {
                        num = ((!flag3) ? 28679 : 28653);
                        break;
                    }
                case CursorID.Ok:
                    {
                        num = 28669;
                        break;
                    }
                case CursorID.PickMove:
                    {
                        num = 28671;
                        break;
                    }
                default:
                    {
                        // Identifiers with no mapping keep their own numeric value, which is how
                        // the check before loading tells them apart from the module's resource
                        // numbers.
                        num = (int)id;
                        break;
                    }
            }
            if (num != -1)
            {
                // A number that is already in the dictionary reuses its cached handle, so each
                // cursor is loaded at most once per process.
                if (!GbCursor.dic.TryGetValue(num, out intPtr))
                {
                    // A number equal to the identifier's own value came from the default branch
                    // and is loaded with a zero instance handle, the form LoadCursor uses for
                    // system cursors.
                    if (num == (int)id)
                    {
                        // The ushort cast keeps the low 16 bits, the range of a resource ordinal;
                        // values such as 28658 pass through unchanged.
                        intPtr = Win32.LoadCursor(IntPtr.Zero, (int)((ushort)num));
                    }
                    else
                    {
                        // Mapped numbers are resources of the first module of the executing
                        // assembly, so that module's instance handle is passed.
                        IntPtr hinstance = Marshal.GetHINSTANCE(Assembly.GetExecutingAssembly().GetModules()[0]);
                        intPtr = Win32.LoadCursor(hinstance, (int)((ushort)num));
                    }
                    // The handle is cached even if LoadCursor returned zero, so a failed load is
                    // not retried.
                    GbCursor.dic.Add(num, intPtr);
                }
                // Stores the resolved number, not the enum value; a cast back to CursorID usually
                // lands in the default branch, and the dictionary then returns the handle cached
                // under that number.
                GbCursor.currentColerCode = num;
            }
            return Win32.SetCursor(intPtr.ToPointer());
        }
        /// <summary>
        /// Re-applies the last cursor through the cache described above; before any cursor is set
        /// it passes -1 cast to CursorID.
        /// </summary>
        public static void SetCursor()
        {
            GbCursor.SetCursor((CursorID)GbCursor.currentColerCode);
        }
        /// <summary>
        /// Returns the resolved number from the most recent non-Null SetCursor call, or -1 if none
        /// has happened.
        /// </summary>
        public static int GetCursorID()
        {
            return GbCursor.currentColerCode;
        }
        public static CursorID GetOSnapCursorID(OSnap snapID, int angleCode)
        {
            // Snap modes without a case below, and angle codes not listed, keep this Arrow
            // default.
            CursorID result = CursorID.Arrow;
            switch (snapID)
            {
                case OSnap.Center:
                    {
                        result = CursorID.Center;
                        break;
                    }
                case OSnap.Null:
                    {
                        result = CursorID.Null;
                        break;
                    }
                case OSnap.Nearest:
                    {
                        result = CursorID.Nearest;
                        break;
                    }
                case OSnap.EndPoint:
                    {
                        result = CursorID.Endpoint;
                        break;
                    }
                case OSnap.MidPoint:
                    {
                        result = CursorID.Midpoint;
                        break;
                    }
                case OSnap.Intersection:
                    {
                        result = CursorID.Intersection;
                        break;
                    }
                case OSnap.Quadrant:
                    {
                        result = CursorID.Quadrant;
                        break;
                    }
                case OSnap.Perpendicular:
                    {
                        result = CursorID.Perpendicular;
                        break;
                    }
                case OSnap.Angle:
                    {
                        // Codes 1 to 4 pick the angle cursors and 11 to 14 the matching
                        // nearest-angle cursors; for example code 12 gives Nearest30, while code 5
                        // leaves Arrow.
                        if (angleCode == 1)
                        {
                            result = CursorID.Angle0;
                        }
                        else
                        {
                            if (angleCode == 2)
                            {
                                result = CursorID.Angle30;
                            }
                            else
                            {
                                if (angleCode == 3)
                                {
                                    result = CursorID.Angle45;
                                }
                                else
                                {
                                    if (angleCode == 4)
                                    {
                                        result = CursorID.Angle90;
                                    }
                                    else
                                    {
                                        if (angleCode == 11)
                                        {
                                            result = CursorID.Nearest0;
                                        }
                                        else
                                        {
                                            if (angleCode == 12)
                                            {
                                                result = CursorID.Nearest30;
                                            }
                                            else
                                            {
                                                if (angleCode == 13)
                                                {
                                                    result = CursorID.Nearest45;
                                                }
                                                else
                                                {
                                                    if (angleCode == 14)
                                                    {
                                                        result = CursorID.Nearest90;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    }
                case OSnap.Grid:
                    {
                        // When this system variable reads zero, grid snapping shows the plain
                        // Nearest cursor instead of the grid variant.
                        if (GbSystemVariable.GetInt32(8234) == 0)
                        {
                            result = CursorID.Nearest;
                        }
                        else
                        {
                            result = CursorID.NearestGrid;
                        }
                        break;
                    }
            }
            return result;
        }
        public static void BeginWaitCursor()
        {
            // Only the first Begin of a nested series saves the cursor, so later calls cannot
            // overwrite it with Wait.
            if (GbCursor.oldCursorCode == -1)
            {
                // With no cursor set yet, End goes back to the arrow rather than leaving Wait.
                GbCursor.oldCursorCode = GbCursor.currentColerCode == -1 ? (int)CursorID.Arrow : GbCursor.currentColerCode;
                GbCursor.SetCursor(CursorID.Wait);
            }
        }
        public static void EndWaitCursor()
        {
            if (GbCursor.oldCursorCode != -1)
            {
                // The saved value is a resolved number, so restoring it relies on the dictionary
                // lookup like the parameterless SetCursor.
                GbCursor.SetCursor((CursorID)GbCursor.oldCursorCode);
            }
            // Reset unconditionally, so one End closes any number of nested Begin calls and an End
            // without a Begin does nothing else.
            GbCursor.oldCursorCode = -1;
        }
        /// <summary>
        /// Cursor number to restore after the wait cursor; -1 means no wait cursor is active.
        /// </summary>
        private static int oldCursorCode = -1;
        /// <summary>
        /// Resolved number of the cursor last applied by SetCursor, or -1 before any non-Null
        /// cursor is set.
        /// </summary>
        private static int currentColerCode = -1;
        /// <summary>
        /// Cache from resolved number to loaded cursor handle; the code here only adds entries and
        /// never removes them.
        /// </summary>
        private static Dictionary<int, IntPtr> dic = new Dictionary<int, IntPtr>();
    }
}

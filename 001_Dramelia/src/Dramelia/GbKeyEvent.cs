/*
 * Captures a keystroke as a key code plus Alt, Control and Shift flags, built from a window
 * message, a character with flags, or WinForms KeyEventArgs. KeyData and Modifiers then combine
 * these into System.Windows.Forms.Keys values.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dramelia
{
    public class GbKeyEvent
    {
        private bool alt;
        private bool control;
        private bool shift;
        private Keys keyCode;
        public GbKeyEvent(uint message, ulong wParam, long lParam)
        {
            this.alt = false;
            this.control = false;
            this.shift = false;
            this.keyCode = Keys.None;
            // The unsigned subtraction wraps for messages below 256, so only 256 through 265 pass.
            // For example, 255 becomes 4294967295 and fails, and every other message leaves all
            // fields cleared.
            if (message - 256u <= 9u)
            {
                // Shifting the state right by 15 leaves a non-zero value only when bit 15 or a
                // higher bit is set; 18, 17 and 16 are queried for Alt, Control and Shift
                // respectively.
                int altState = (int)Module1.GetKeyState(18) >> 15;
                this.alt = (altState != 0);
                int controlState = (int)Module1.GetKeyState(17) >> 15;
                this.control = (controlState != 0);
                int shiftState = (int)Module1.GetKeyState(16) >> 15;
                this.shift = (shiftState != 0);
                this.keyCode = (Keys)wParam;
            }
        }
        /// <summary>
        /// Reads the modifier state the same way but accepts any character, and ignores the repeat
        /// count and flags.
        /// </summary>
        public GbKeyEvent(uint nChar, uint nRepCnt, uint nFlags)
        {
            int altState = (int)Module1.GetKeyState(18) >> 15;
            this.alt = (altState != 0);
            int controlState = (int)Module1.GetKeyState(17) >> 15;
            this.control = (controlState != 0);
            int shiftState = (int)Module1.GetKeyState(16) >> 15;
            this.shift = (shiftState != 0);
            this.keyCode = (Keys)nChar;
        }
        public GbKeyEvent(KeyEventArgs e)
        {
            this.alt = e.Alt;
            this.control = e.Control;
            this.shift = e.Shift;
            this.keyCode = e.KeyCode;
        }
        /// <summary>
        /// Leaves every field at its default: no modifiers and key code None.
        /// </summary>
        private GbKeyEvent()
        {
        }
        public Keys KeyCode
        {
            get
            {
                return this.keyCode;
            }
        }
        public int KeyValue
        {
            get
            {
                return (int)this.keyCode;
            }
        }
        public bool Alt
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.alt;
            }
        }
        public bool Control
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.control;
            }
        }
        public bool Shift
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.shift;
            }
        }
        public Keys KeyData
        {
            get
            {
                // Merges the modifier bits above the key code; for example, Control with A gives
                // Keys.Control | Keys.A.
                return this.Modifiers | this.keyCode;
            }
        }
        public Keys Modifiers
        {
            get
            {
                // Builds the Keys modifier bits: 262144 for Alt, 131072 for Control, 65536 for
                // Shift. Alt together with Shift therefore yields 327680.
                int num = 0;
                int altFlag;
                if (!this.alt)
                {
                    altFlag = num;
                }
                else
                {
                    altFlag = 262144;
                }
                num = altFlag;
                if (this.control)
                {
                    num |= 131072;
                }
                if (this.shift)
                {
                    num |= 65536;
                }
                return (Keys)num;
            }
        }
    }
}

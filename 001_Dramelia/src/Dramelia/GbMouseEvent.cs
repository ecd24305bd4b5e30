/*
 * Holds one mouse event as button, position, wheel delta and Shift/Control state. It is built from
 * a packed flag word, from explicit values, or from a WinForms MouseEventArgs. GetMfcMouseFlags
 * packs the state back into the flag word, with bits 1 left, 2 right, 4 Shift, 8 Control and 16
 * middle.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Dramelia
{
    public class GbMouseEvent
    {
        private MouseButtons m_button;
        private int m_x;
        private int m_y;
        private int m_delta;
        private bool m_shift;
        private bool m_control;

#region Constructors
        /// <summary>
        /// If several button bits are set, later checks win: middle over right over left. If none
        /// is set, m_button stays MouseButtons.None. Example: nFlags 13 (1|4|8) gives Left with
        /// Shift and Control.
        /// </summary>
        public GbMouseEvent(uint nFlags, int x, int y, int delta)
        {
            int controlBit;
            int n = (int)(nFlags >> 2) & 1;
            m_shift = n != 0;
            controlBit = (int)(nFlags >> 3) & 1;
            m_control = controlBit != 0;
            if ((nFlags & 1U) != 0U)
                m_button = MouseButtons.Left;
            if ((nFlags & 2U) != 0U)
                m_button = MouseButtons.Right;
            if ((nFlags & 16U) != 0U)
                m_button = MouseButtons.Middle;
            m_x = x;
            m_y = y;
            m_delta = delta;
        }

        /// <summary>
        /// Same decoding as the previous constructor, with the wheel delta fixed at 0.
        /// </summary>
        public GbMouseEvent(uint nFlags, int x, int y)
        {
            int controlBit;
            int n = (int)(nFlags >> 2) & 1;
            m_shift = n != 0;
            controlBit = (int)(nFlags >> 3) & 1;
            m_control = controlBit != 0;
            if ((nFlags & 1U) != 0U)
                m_button = MouseButtons.Left;
            if ((nFlags & 2U) != 0U)
                m_button = MouseButtons.Right;
            if ((nFlags & 16U) != 0U)
                m_button = MouseButtons.Middle;
            m_x = x;
            m_y = y;
            m_delta = 0;
        }

        /// <summary>
        /// clicks is not stored, and Shift and Control stay false.
        /// </summary>
        public GbMouseEvent(MouseButtons button, int clicks, int x, int y, int delta)
        {
            m_button = button;
            m_x = x;
            m_y = y;
            m_delta = delta;
        }

        public GbMouseEvent(MouseEventArgs e)
        {
            m_control = false;
            m_shift = false;
            // The modifier keys are read from the keyboard state when this object is created,
            // since MouseEventArgs carries none.
            if ((Control.ModifierKeys & Keys.Control) != Keys.None)
                m_control = true;
            if ((Control.ModifierKeys & Keys.Shift) != Keys.None)
                m_shift = true;
            m_button = e.Button;
            m_x = e.X;
            m_y = e.Y;
            m_delta = e.Delta;
        }

        private GbMouseEvent()
        {
        }
#endregion
#region Properties
        public MouseButtons Button
        {
            get
            {
                return m_button;
            }
        }

        public int Delta
        {
            get
            {
                return m_delta;
            }
        }

        public int X
        {
            get
            {
                return m_x;
            }
        }

        public int Y
        {
            get
            {
                return m_y;
            }
        }

        public Point Location
        {
            get
            {
                return new Point(m_x, m_y);
            }
        }
#endregion

        /// <summary>
        /// This packs the state back into the flag word the first two constructors decode. Example:
        /// Right with Shift gives 2|4 = 6, which decodes back to Right with Shift. Buttons other
        /// than Left, Right and Middle add no button bit.
        /// </summary>
        public uint GetMfcMouseFlags()
        {
            uint num = !m_control ? 0U : 8U;
            if (m_shift)
                num |= 4U;
            switch (m_button)
            {
                case MouseButtons.Left:
                    num |= 1U;
                    break;
                case MouseButtons.Right:
                    num |= 2U;
                    break;
                case MouseButtons.Middle:
                    num |= 16U;
                    break;
            }
            return num;
        }
    }
}

using System;
using System.Drawing;

namespace Dramelia
{
    /// <summary>
    /// Links a view, a model and the running command: it takes mouse and key input, keeps the
    /// last event and its point on the view's input plane for the command to read, and hands each
    /// counted input (button press or key) to the command on top of GbCommandManager, which then
    /// runs one step. Moves only update the current point and the command's coordinate display.
    /// </summary>
    public class GbController : IDisposable
    {
        protected GbView m_view;
        protected GbModel m_model;
        protected int m_inputCount;
        protected bool m_chainOfCommand;
        protected bool m_showingBoundingBox;
        protected GbMouseEvent m_mouseEvent;
        protected GbKeyEvent m_keyEvent;
        protected Ge3dPoint m_point;
        protected bool m_hasPoint;
        protected CursorID m_cursorID = CursorID.Arrow;

        public GbView view { get { return m_view; } set { m_view = value; } }
        public GbModel model { get { return m_model; } set { m_model = value; } }
        /// <summary>Button presses and keys taken since the command started or was cancelled.</summary>
        public int inputCount { get { return m_inputCount; } }
        public bool chainOfCommand { get { return m_chainOfCommand; } set { m_chainOfCommand = value; } }
        /// <summary>The last mouse event, or null when the last input was a key.</summary>
        public GbMouseEvent mouseEvent { get { return m_mouseEvent; } }
        /// <summary>The last key event, or null when the last input was the mouse.</summary>
        public GbKeyEvent keyEvent { get { return m_keyEvent; } }
        /// <summary>The last mouse position on the view's input plane (WCS).</summary>
        public Ge3dPoint point { get { return m_point; } }
        /// <summary>False when the last mouse position could not be put on the input plane.</summary>
        public bool hasPoint { get { return m_hasPoint; } }
        public CursorID cursorID { get { return m_cursorID; } }
        /// <summary>Whether a drag shows only a bounding box (the view then keeps its frame copy).</summary>
        public bool showingBoundingBox { get { return m_showingBoundingBox; } set { m_showingBoundingBox = value; } }

        public bool isShowingBoundingBox() { return m_showingBoundingBox; }

        public void setCursorID(CursorID id)
        {
            m_cursorID = id;
            GbCursor.SetCursor(id);
        }

        /// <summary>Forgets the input taken so far.</summary>
        public virtual void cancel()
        {
            m_inputCount = 0;
            m_mouseEvent = null;
            m_keyEvent = null;
            m_hasPoint = false;
        }

        private void takePoint(GbMouseEvent e)
        {
            m_mouseEvent = e;
            m_keyEvent = null;
            Ge3dPoint p = new Ge3dPoint();
            m_hasPoint = m_view != null && m_view.projectingInputPlane(new Point(e.X, e.Y), ref p);
            if (m_hasPoint) m_point = p;
        }

        /// <summary>The command on top of the manager when this controller drives it, else null.</summary>
        protected GbCommand command
        {
            get
            {
                GbCommand top = GbCommandManager.Current.peek();
                return top != null && top.controller == this ? top : null;
            }
        }

        /// <summary>Runs the driven command one step on the input just taken.</summary>
        protected bool step()
        {
            if (command == null) return false;
            GbCommandManager.Current.commandLoop();
            return true;
        }

        public virtual bool mouseDown(GbMouseEvent e)
        {
            takePoint(e);
            m_inputCount++;
            return step();
        }

        public virtual bool mouseMove(GbMouseEvent e)
        {
            takePoint(e);
            GbCommand cmd = command;
            if (cmd == null || !m_hasPoint) return false;
            Ge3dPoint p = m_point;
            cmd.UpdateCoordinate(ref p);
            return true;
        }

        public virtual bool mouseUp(GbMouseEvent e)
        {
            takePoint(e);
            return command != null;
        }

        public virtual bool keyDown(GbKeyEvent e)
        {
            m_keyEvent = e;
            m_mouseEvent = null;
            m_inputCount++;
            return step();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_view = null;
                m_model = null;
                m_mouseEvent = null;
                m_keyEvent = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

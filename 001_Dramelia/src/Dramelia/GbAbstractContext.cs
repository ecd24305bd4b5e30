/*
 * Abstract base that holds shared context state: a view, a projection, several boolean flags, a
 * background color and an integer lock flag. Each property reads or writes its protected field
 * directly, with no checks and no side effects, so any value, including null, is accepted.
 */
using System.Windows;
using Dramelia.StPL;
using System.Collections.Concurrent;

namespace Dramelia
{
    public abstract class GbAbstractContext : Dramelia.StPL.StObject
    {
        /// <summary>
        /// Protected, so subclasses may read or write these fields directly and skip the
        /// properties.
        /// </summary>
        protected GbView m_view;
        protected GbProjection m_projection;

        protected bool m_highlightMode;
        protected bool m_grayMode;

        protected bool m_interrupt;

        protected bool m_isPicking;
        protected bool m_isNearestPick;

        protected bool m_isRecording;

        /// <summary>
        /// Stays at default(Color), which is Color.Empty, until a caller assigns it.
        /// </summary>
        protected System.Drawing.Color m_backgroundColor;

        /// <summary>
        /// An int rather than a bool, and this class gives its values no meaning.
        /// </summary>
        protected int m_lockFlag;

        public GbView View
        {
            get { return m_view; }
            set { m_view = value; }
        }

        public GbProjection projection
        {
            get { return m_projection; }
            set { m_projection = value; }
        }

        public bool highlightMode
        {
            get { return m_highlightMode; }
            set { m_highlightMode = value; }
        }

        public bool grayMode
        {
            get { return m_grayMode; }
            set { m_grayMode = value; }
        }

        public bool interrupt
        {
            get { return m_interrupt; }
            set { m_interrupt = value; }
        }

        public bool isPicking
        {
            get { return m_isPicking; }
            set { m_isPicking = value; }
        }

        public bool isNearestPick
        {
            get { return m_isNearestPick; }
            set { m_isNearestPick = value; }
        }

        public bool isRecording
        {
            get { return m_isRecording; }
            set { m_isRecording = value; }
        }

        public System.Drawing.Color backgroundColor
        {
            get { return m_backgroundColor; }
            set { m_backgroundColor = value; }
        }

        public int lockFlag
        {
          get { return this.m_lockFlag; }
          set { this.m_lockFlag = value; }
        }

        /// <summary>
        /// Sets nothing, so View and projection start null, every flag false and lockFlag 0.
        /// </summary>
        public GbAbstractContext()
        {
        }
    }
}

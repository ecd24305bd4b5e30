/*
 * Abstract bounded curve defined by a list of points and a closed flag, starting open. Subclasses
 * supply enclose and reverse, which return polylines.
 */
using System.Collections.Generic;

namespace Dramelia.Ellano
{
    public abstract partial class EllanoPolyline:EllanoBoundedCurve
    {
        protected List<EllanoPoint> m_points;

        protected bool m_closed;

        public abstract EllanoPolyline enclose();
        public abstract EllanoPolyline reverse();
        public EllanoPolyline Duplicate()
        {
            return (EllanoPolyline) this.Clone();
        }

        public EllanoPolyline clone()
        {
            // Shallow copy: the copy shares the same point list, so edits to it show in both.
            return (EllanoPolyline) this.MemberwiseClone();
        }
        protected EllanoPolyline():base()
        {
            m_closed = false;
        }

        public override bool isPolyline()
        {
            return true;
        }
        public List<EllanoPoint> points
        {
            get { return m_points; }
            set { m_points = value; }
        }

        /// <summary>
        /// m_points is not set by the constructor, so this throws NullReferenceException until
        /// points is assigned.
        /// </summary>
        public int PointCount
        {
            get { return m_points.Count; }
        }

        public bool closed {
            get { return m_closed; }
            set { m_closed = value; }
        }
        
    }
}

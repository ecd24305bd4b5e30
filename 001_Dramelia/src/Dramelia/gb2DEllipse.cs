/*
 * Wraps a 2D ellipse geometry as a curve object with the same two-way link, and reports an arc
 * when the ellipse geometry is not periodic.
 */
namespace Dramelia
{
    using System.Windows.Forms;

    public class Gb2dEllipse : GbCurve
    {
        public Gb2dEllipse copy()
        {
            return (Gb2dEllipse)(this.Clone());
        }

        public Gb2dEllipse clone()
        {
            return (Gb2dEllipse)MemberwiseClone();
        }

        public Gb2dEllipse(Ge2dEllipse geom)
        {
            try {
                m_geometry = geom;
                geom.obj = this;
            } catch {
                Dispose(true);
                throw;
            }
        }

        public Gb2dEllipse()
        {

        }

        public override bool isEllipse()
        {
            return true;
        }
        public override bool isArc()
        {
            // A full, periodic ellipse yields false; the cast throws InvalidCastException if
            // m_geometry holds some other geometry type.
            return (!(((Ge2dEllipse)m_geometry).isPeriodic()));
        }

        public override ObjectType objectType { get { return ObjectType.Ellipse2D; } }
    }
}

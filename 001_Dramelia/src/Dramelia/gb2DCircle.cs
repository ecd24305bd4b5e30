/*
 * Wraps a 2D circle geometry as a curve object, linking the two both ways; an arc is a circle
 * whose geometry is not periodic.
 */
namespace Dramelia
{
    using System.Windows.Forms;

    public class Gb2dCircle : GbCurve
    {
        public Gb2dCircle copy()
        {
            return (Gb2dCircle)(this.Clone());
        }

        public Gb2dCircle clone()
        {
            // MemberwiseClone copies shallowly, so the clone shares the geometry, whose obj still
            // points at the original.
            return (Gb2dCircle)MemberwiseClone();
        }

        public Gb2dCircle(Ge2dCircle geom)
        {
            try {
                m_geometry = geom;
                geom.obj = this;
            } catch {
                Dispose(true);
                throw;
            }
        }

        public Gb2dCircle()
        {

        }

        public override bool isCircle()
        {
            return true;
        }

        public override bool isArc()
        {
            return (!(((Ge2dCircle)m_geometry).isPeriodic()));
        }

        public override ObjectType objectType { get { return ObjectType.Circle2D; } }
    }
}
